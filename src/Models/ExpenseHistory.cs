/*
 * Pairs a month with a whole-number expense amount; it has no Id and no set in the context.
 */
using System;
using System.Web;

namespace FitnessTime.Models
{
    public class ExpenseHistory
    {
        public DateTime forMonth { get; set; }
        public int expense { get; set; }
    }
}
