/*
 * Pairs a month with a whole-number income amount; it has no Id and no set in the context.
 */
using System;
using System.Web;

namespace FitnessTime.Models
{
    public class IncomeHistory
    {
        public DateTime forMonth { get; set; }
        public int income { get; set; }
    }
}
