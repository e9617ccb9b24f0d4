/*
 * Holds one income entry, with a name, whole-number amount and date, plus a user id in Uid and a
 * User navigation property.
 */
using System;
using System.Web;

namespace FitnessTime.Models
{
    public class Income
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Amount { get; set; }
        public DateTime Date { get; set; }
        public int Uid { get; set; }

        public virtual User User { get; set; }
    }
}
