/*
 * Holds a dated tip text, with FromId linking the User who wrote it.
 */
using System;
using System.Web;

namespace FitnessTime.Models
{
    public class Tip
    {
        public int Id { get; set; }
        public string Details { get; set; }
        public DateTime Date { get; set; }
        public int FromId { get; set; }

        public virtual User User { get; set; }
    }
}
