/*
 * Holds one news item: its subject, its details, the audience in For, a date, an id in FromId and
 * a User navigation property.
 */
using System;
using System.Web;

namespace FitnessTime.Models
{
    public class News
    {
        public int Id { get; set; }
        public string Subject { get; set; }
        public string Details { get; set; }
        public string For { get; set; }
        public DateTime Date { get; set; }
        public int FromId { get; set; }

        public virtual User User { get; set; }
    }
}
