using System;
using System.Web;

namespace FitnessTime.Models
{
    /// <summary>
    /// Holds one scheduled appointment and the two users it links.
    /// </summary>
    public class Appointment
    {
        public int Id { get; set; }
        /// <summary>
        /// Time of day is kept as free text, apart from the DateTime Date.
        /// </summary>
        public string Time { get; set; }
        public DateTime Date { get; set; }
        public string Summary { get; set; }
        public string Details { get; set; }
        public int Cid { get; set; }
        public int Nid { get; set; }

        /// <summary>
        /// User and User1 are two separate links to User records, matched by User.Appointments and
        /// User.Appointments1.
        /// </summary>
        public virtual User User { get; set; }
        public virtual User User1 { get; set; }
    }
}
