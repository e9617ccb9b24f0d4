/*
 * Logs one weight reading for a user on a given date, kept as a double.
 */
using System;
using System.Web;

namespace FitnessTime.Models
{
    public class WeightProgress
    {
        public int Id { get; set; }
        public double Weight { get; set; }
        public DateTime Date { get; set; }
        public int Uid { get; set; }

        public virtual User User { get; set; }
    }
}
