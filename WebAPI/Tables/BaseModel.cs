using System;

namespace WebAPI.Tables
{
    /// <summary>
    /// Common fields for server records. A null id means the record has not been saved yet.
    /// </summary>
    public class BaseModel
    {
        public long? id { get; set; }

        /// <summary>
        ///     Gets or sets the uid.
        /// </summary>
        /// <value>The uid.</value>
        public string uid { get; set; }

        /// <summary>
        ///     Gets or sets the created_at.
        /// </summary>
        public DateTime created_at { get; set; } = DateTime.Now;

        /// <summary>
        ///     Gets or sets the updated_at.
        /// </summary>
        public DateTime updated_at { get; set; } = DateTime.Now;
    }
}
