/*
 * Stores a user's request for an appointment, with free-text details and a date.
 */
using System;
using System.Web;

namespace FitnessTime.Models
{
    public class AppointmentRequest
    {
        public int Id { get; set; }
        public int Uid { get; set; }
        public string Details { get; set; }
        public DateTime Date { get; set; }

        public virtual User User { get; set; }
    }
}
