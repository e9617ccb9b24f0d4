/*
 * Extends User with one extra whole-number Amount property.
 */
using System;
using System.Web;

namespace FitnessTime.Models
{
    public class FinanceUser : User
    {
        public int Amount { get; set; }
    }
}
