using System;

namespace WebAPI.Tables
{
    /// <summary>
    /// Update check reply. build is the integer compared with the build sent to checkUpdate.
    /// </summary>
    [Serializable]
    public class Versions
    {
        /// <summary>
        /// Gets or sets the user_account.
        /// </summary>
        /// <value>The user_account.</value>
        public string user_account { get; set; }
        /// <summary>
        /// Gets or sets the user_name.
        /// </summary>
        /// <value>The user_name.</value>
        public string user_name { get; set; }

        /// <summary>
        /// Gets or sets the uid.
        /// </summary>
        /// <value>The uid.</value>
        public string uid { get; set; }

        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string name { get; set; }

        /// <summary>
        /// Gets or sets the icon.
        /// </summary>
        /// <value>The icon.</value>
        public string icon { get; set; }

        /// <summary>
        /// Gets or sets the platform.
        /// </summary>
        /// <value>The platform.</value>
        public int platform { get; set; }

        /// <summary>
        /// Gets or sets the origin.
        /// </summary>
        /// <value>The origin.</value>
        public string origin { get; set; }

        /// <summary>
        /// Gets or sets the version.
        /// </summary>
        /// <value>The version.</value>
        public string version { get; set; }

        /// <summary>
        /// Gets or sets the download_url.
        /// </summary>
        /// <value>The download_url.</value>
        public string download_url { get; set; }

        /// <summary>
        /// Gets or sets the download_url2.
        /// </summary>
        /// <value>The download_url2.</value>
        public string download_url2 { get; set; }

        /// <summary>
        /// Gets or sets the log.
        /// </summary>
        /// <value>The log.</value>
        public string log { get; set; }

        /// <summary>
        /// Gets or sets the build.
        /// </summary>
        /// <value>The build.</value>
        public int build { get; set; }

        /// <summary>
        /// Gets or sets the deleted_at.
        /// </summary>
        public string deleted_at { get; set; }

        /// <summary>
        /// Gets or sets the remark.
        /// </summary>
        /// <value>The remark.</value>
        public string remark { get; set; }

        /// <summary>
        /// Gets or sets the created_at.
        /// </summary>
        public DateTime created_at { get; set; }

        /// <summary>
        /// Gets or sets the updated_at.
        /// </summary>
        public DateTime updated_at { get; set; }

        /// <summary>
        /// 更新模式：[0]普通升级[1]强制用户升级[2]网站维护升级[3]强制升级
        /// </summary>
        public int update_model { get; set; }

        /// <summary>
        /// The platform record of this version, when the service includes it.
        /// </summary>
        public Platform pf { get; set; }
    }
}
