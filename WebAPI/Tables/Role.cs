using System;
using System.Collections.Generic;

namespace WebAPI.Tables
{
    /// <summary>
    /// Role as returned by the service. role_authorities links it to Authority records.
    /// </summary>
    public class Role
    {
        public string uid { get; set; }

        public string name { get; set; }

        public string role { get; set; }

        public string deleted_at { get; set; }

        public string remark { get; set; }

        public System.DateTime created_at { get; set; }

        public System.DateTime updated_at { get; set; }

        /// <summary>
        /// Join rows, each holding its own Authority.
        /// </summary>
        public List<RoleAuthorities> role_authorities { get; set; }

        public string authorities_name { get; set; }

    }

    /// <summary>
    /// Links one role to one authority by uid. The nested authority is filled when the service
    /// includes it.
    /// </summary>
    public class RoleAuthorities
    {
        /// <summary>
        ///     Gets or sets the uid.
        /// </summary>
        /// <value>The uid.</value>
        public string uid { get; set; }

        /// <summary>
        ///     Gets or sets the role_uid.
        /// </summary>
        /// <value>The role_uid.</value>
        public string role_uid { get; set; }

        /// <summary>
        ///     Gets or sets the authority_uid.
        /// </summary>
        /// <value>The authority_uid.</value>
        public string authority_uid { get; set; }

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

        public Authority authority { get; set; }
    }
}
