/*
 * Holds one expense: its type, a whole-number amount and its date.
 */
using System;
using System.Web;

namespace FitnessTime.Models
{
    public class Expense
    {
        public int Id { get; set; }
        public string Type { get; set; }
        public int Amount { get; set; }
        public DateTime Date { get; set; }
    }
}
