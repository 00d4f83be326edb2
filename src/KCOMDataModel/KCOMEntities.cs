/*
 * An Entity Framework Core context for PostgreSQL, plus the two row types it maps. The caller
 * supplies the connection string, and OnConfiguring applies it each time a context is configured.
 * FINAL_PDF rows describe conversion jobs, and MARKUP rows attach boxes with text to a job through
 * FINAL_ID.
 */
using Microsoft.EntityFrameworkCore;
using System;

namespace KCOMDataModel.DataModel
{
    public class KCOMEntities : DbContext
    {
        private readonly string connectionString;

        public KCOMEntities(string connectionString)
        {
            this.connectionString = connectionString;
        }

        public DbSet<FINAL_PDF> FINAL_PDF { get; set; }
        public DbSet<MARKUP> MARKUP { get; set; }

        protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
        {
            optionsBuilder.UseNpgsql(connectionString);
        }
    }

    public class FINAL_PDF
    {
        public string ID { get; set; }
        /// <summary>
        /// Holds the numeric value of a FinalStatus.
        /// </summary>
        public int STATUS { get; set; }
        public string EXCEPTION { get; set; }
        public DateTime? END_DATETIME { get; set; }
        public string SOURCE_FILE { get; set; }
        public string RESULT_FILE { get; set; }
    }

    public class MARKUP
    {
        public string ID { get; set; }
        /// <summary>
        /// Matches FINAL_PDF.ID. This is the key the renderer filters markups on.
        /// </summary>
        public string FINAL_ID { get; set; }
        /// <summary>
        /// A 1-based page number, because iText counts pages that way.
        /// </summary>
        public int PAGE { get; set; }
        public float X { get; set; }
        public float Y { get; set; }
        public float WIDTH { get; set; }
        public float HEIGHT { get; set; }
        public string TEXT { get; set; }
    }
}
