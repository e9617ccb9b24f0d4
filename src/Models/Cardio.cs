/*
 * Records one user's joining date in the cardio class, linked by Uid to that User.
 */
using System;
using System.Web;

namespace FitnessTime.Models
{
    public class Cardio
    {
        public int Id { get; set; }
        public DateTime JoiningDate { get; set; }
        public int Uid { get; set; }

        public virtual User User { get; set; }
    }
}
