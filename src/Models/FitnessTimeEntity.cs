/*
 * Gives Entity Framework access to the fitness database, with one DbSet for each stored table. The
 * model is not built from these classes in code. It comes from the mapping metadata named in the
 * connection string, so any table or column change must be made there as well.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace FitnessTime.Models
{
    public class FitnessTimeEntity : DbContext
    {
        /// <summary>
        /// With the "name=" form, the connection string must exist in the configuration file under
        /// that name, or Entity Framework throws when it first connects.
        /// </summary>
        public FitnessTimeEntity()
            : base("name=FitnessTimeEntity")
        {
        }

        /// <summary>
        /// Throwing here stops Code First from building a model from the classes. If the connection
        /// string carries no model metadata, the context fails at this point instead of guessing a
        /// schema.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<Aerobic> Aerobics { get; set; }
        public virtual DbSet<AppointmentRequest> AppointmentRequests { get; set; }
        public virtual DbSet<Appointment> Appointments { get; set; }
        public virtual DbSet<Cardio> Cardios { get; set; }
        public virtual DbSet<Equipment> Equipments { get; set; }
        public virtual DbSet<Expense> Expenses { get; set; }
        public virtual DbSet<Fee> Fees { get; set; }
        public virtual DbSet<Income> Incomes { get; set; }
        public virtual DbSet<News> News { get; set; }
        public virtual DbSet<Physical> Physicals { get; set; }
        public virtual DbSet<Tip> Tips { get; set; }
        public virtual DbSet<Trainer> Trainers { get; set; }
        public virtual DbSet<User> Users { get; set; }
        public virtual DbSet<WeightProgress> WeightProgresses { get; set; }
        public virtual DbSet<Yoga> Yogas { get; set; }
    }
}
