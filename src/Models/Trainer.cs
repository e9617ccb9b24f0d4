/*
 * Holds one row with two user ids, Uid and Tid, and a date, plus two User navigation properties,
 * User and User1.
 */
using System;
using System.Web;

namespace FitnessTime.Models
{
    public class Trainer
    {
        public int Id { get; set; }
        public int Uid { get; set; }
        public int Tid { get; set; }
        public DateTime Date { get; set; }

        public virtual User User { get; set; }
        public virtual User User1 { get; set; }
    }
}
