/*
 * Describes a member or staff account, with validation attributes that MVC checks on posted forms.
 * It also holds navigation collections for every table that refers to a user. The attributes check
 * input only. Name, Address, Gender and the Authority, Type and Status fields are not required,
 * and their values are not limited to a set list.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.ComponentModel.DataAnnotations;

namespace FitnessTime.Models
{
    public class User
    {
        /// <summary>
        /// Every navigation collection starts as an empty HashSet, so related rows can be added to
        /// a new User before it is saved, with no null checks.
        /// </summary>
        public User()
        {
            this.Aerobics = new HashSet<Aerobic>();
            this.AppointmentRequests = new HashSet<AppointmentRequest>();
            this.Appointments = new HashSet<Appointment>();
            this.Appointments1 = new HashSet<Appointment>();
            this.Cardios = new HashSet<Cardio>();
            this.Incomes = new HashSet<Income>();
            this.News = new HashSet<News>();
            this.Physicals = new HashSet<Physical>();
            this.Tips = new HashSet<Tip>();
            this.Trainers = new HashSet<Trainer>();
            this.Trainers1 = new HashSet<Trainer>();
            this.WeightProgresses = new HashSet<WeightProgress>();
            this.Yogas = new HashSet<Yoga>();
        }

        public int Id { get; set; }

        /// <summary>
        /// The attribute requires the whole string to match, so "Ann Lee" passes but "Ann" fails.
        /// Empty input passes, since Name is not Required.
        /// </summary>
        [RegularExpression(@"\w.*\s.*\w", ErrorMessage = "Enter Full Name")]
        [Display(Name = "Full Name")]
        public string Name { get; set; }

        [Required(ErrorMessage = "Enter Email Address")]
        [EmailAddress(ErrorMessage = "Invalid Email Address")]
        public string Email { get; set; }

        /// <summary>
        /// The length is counted in characters, so 7 fails and 8 through 15 pass.
        /// </summary>
        [Required(ErrorMessage = "Enter Password")]
        [StringLength(15, ErrorMessage = "Password Length must be between 8 and 15", MinimumLength = 8)]
        public string Password { get; set; }
        public string Address { get; set; }
        
        /// <summary>
        /// Three forms pass: a +92 or 0092 prefix, an optional hyphen, 3 digits, an optional hyphen
        /// and 7 digits; exactly 11 digits; or 4 digits, a hyphen and 7 digits, such as
        /// "1234-1234567".
        /// </summary>
        [RegularExpression(@"^((\+92)|(0092))-{0,1}\d{3}-{0,1}\d{7}$|^\d{11}$|^\d{4}-\d{7}$", ErrorMessage = "Enter a Valid Phone Number")]
        [Display(Name = "Phone Number")]
        public string PhoneNumber { get; set; }
        public string Gender { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        [Display(Name = "Date of Joining")]
        public System.DateTime DateOfJoining { get; set; }
        public string Authority { get; set; }
        public string Type { get; set; }
        public string Status { get; set; }
        public string Picture { get; set; }

        public virtual ICollection<Aerobic> Aerobics { get; set; }
        public virtual ICollection<AppointmentRequest> AppointmentRequests { get; set; }
        /// <summary>
        /// Appointment links users twice, so there are two inverse collections; the same holds for
        /// Trainers and Trainers1.
        /// </summary>
        public virtual ICollection<Appointment> Appointments { get; set; }
        public virtual ICollection<Appointment> Appointments1 { get; set; }
        public virtual ICollection<Cardio> Cardios { get; set; }
        public virtual ICollection<Income> Incomes { get; set; }
        public virtual ICollection<News> News { get; set; }
        public virtual ICollection<Physical> Physicals { get; set; }
        public virtual ICollection<Tip> Tips { get; set; }
        public virtual ICollection<Trainer> Trainers { get; set; }
        public virtual ICollection<Trainer> Trainers1 { get; set; }
        public virtual ICollection<WeightProgress> WeightProgresses { get; set; }
        public virtual ICollection<Yoga> Yogas { get; set; }
    }
}
