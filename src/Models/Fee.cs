/*
 * Holds the fee amounts as whole numbers, one property per charge.
 */
using System.Web;

namespace FitnessTime.Models
{
    public class Fee
    {
        public int Id { get; set; }
        public int Admission { get; set; }
        public int Aerobics { get; set; }
        public int Yoga { get; set; }
        public int Physical { get; set; }
        public int Cardio { get; set; }
        /// <summary>
        /// Premium fees come in two parts, a registration charge and a monthly charge.
        /// </summary>
        public int PremiumRegistration { get; set; }
        public int PremiumMonthly { get; set; }
    }
}
