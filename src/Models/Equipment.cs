/*
 * Holds one piece of equipment: its name, details, purchase date and a whole-number price.
 */
using System;
using System.Web;

namespace FitnessTime.Models
{
    public class Equipment
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Details { get; set; }
        public DateTime PurchaseDate { get; set; }
        public int Price { get; set; }
    }
}
