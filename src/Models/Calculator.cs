/*
 * Holds weight, height and age as one input object; it has no Id and no set in the context.
 */
using System.Web;

namespace FitnessTime.Models
{
    public class Calculator
    {
        public float Weight { get; set; }
        public float Height { get; set; }
        public int Age { get; set; }
    }
}
