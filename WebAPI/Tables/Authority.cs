using System;

namespace WebAPI.Tables
{
    /// <summary>
    ///     Authority definition.
    /// </summary>
    public class Authority
    {
        /// <summary>
        ///     Gets or sets the uid.
        /// </summary>
        /// <value>The uid.</value>
        public string uid { get; set; }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string name { get; set; }

        /// <summary>
        ///     Gets or sets the authority.
        /// </summary>
        /// <value>The authority.</value>
        public string authority { get; set; }

        /// <summary>
        ///     Gets or sets the parent_uid.
        /// </summary>
        /// <value>The parent_uid.</value>
        public string parent_uid { get; set; }

        /// <summary>
        ///     Gets or sets the remark.
        /// </summary>
        /// <value>The remark.</value>
        public string remark { get; set; }

        /// <summary>
        ///     Gets or sets the created_at.
        /// </summary>
        public DateTime created_at { get; set; }

        /// <summary>
        ///     Gets or sets the updated_at.
        /// </summary>
        public DateTime updated_at { get; set; }

        /// <summary>
        ///     Gets or sets the deleted_at.
        /// </summary>
        /// <value>The deleted_at.</value>
        public string deleted_at { get; set; }
    }
}
