using System;

namespace WebAPI.Tables
{
    /// <summary>
    /// User record as returned by the service. role and expired_at start as non-null empty objects,
    /// so readers can go into them without a null check.
    /// </summary>
    public class User
    {
        public UserExpired expired_at { get; set; } = new UserExpired();

        /// <summary>
        /// A response without a role keeps this empty Role and doesn't leave null, unless it
        /// explicitly sends null.
        /// </summary>
        public User()
        {
            this.role = new Role();
        }

        /// <summary>
        ///     Gets or sets the parent_account.
        /// </summary>
        /// <value>The parent_account.</value>
        public string parent_account
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the parent_name.
        /// </summary>
        /// <value>The parent_name.</value>
        public string parent_name
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the uid.
        /// </summary>
        /// <value>The uid.</value>
        public string uid
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the account.
        /// </summary>
        /// <value>The account.</value>
        public string account
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        public string password
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the hash password.
        /// </summary>
        /// <value>The hash password.</value>
        public string hash_password
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string name
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the phone.
        /// </summary>
        /// <value>The phone.</value>
        public string phone
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the email.
        /// </summary>
        /// <value>The email.</value>
        public string email
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the role_uid.
        /// </summary>
        /// <value>The role_uid.</value>
        public string role_uid
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the role_name.
        /// </summary>
        /// <value>The role_name.</value>
        public string role_name
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the invitation_uid.
        /// </summary>
        /// <value>The invitation_uid.</value>
        public string invitation_uid
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the parent_user_uid.
        /// </summary>
        /// <value>The parent_user_uid.</value>
        public string parent_user_uid
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the user_group_uid.
        /// </summary>
        /// <value>The user_group_uid.</value>
        public string user_group_uid
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the token.
        /// </summary>
        /// <value>The token.</value>
        public string token
        {
            // The session token. GlobalApi.UserToken is what the request helpers send.
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the head_url.
        /// </summary>
        /// <value>The head_url.</value>
        public string head_url
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the state.
        /// </summary>
        /// <value>The state.</value>
        public int state
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the state_name.
        /// </summary>
        /// <value>The state_name.</value>
        public string state_name
        {
            get; set;
        }

        /// <summary>
        ///     Gets or sets the remark.
        /// </summary>
        /// <value>The remark.</value>
        public string remark
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the created_at.
        /// </summary>
        public DateTime created_at
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the updated_at.
        /// </summary>
        public DateTime updated_at
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the deleted_at.
        /// </summary>
        /// <value>The deleted_at.</value>
        public string deleted_at
        {
            get;
            set;
        }

        /// <summary>
        ///     Gets or sets the role.
        /// </summary>
        /// <value>The role.</value>
        public Role role
        {
            get;
            set;
        }
        /// <summary>
        /// 客户端标识如下
        /// 配色软件：color
        /// 管理后台：admin
        /// 数据分析软件：analysis
        /// web端：web
        /// 开源版本和商业版本3000：data_beauty开头，比如：data_beauty_open_3000 
        /// （包含开源版本连接3000远程端、以及连接3000的商业端）
        /// </summary>
        public string origin { get; set; }

        /// <summary>
        /// 试用时时间到期时间
        /// </summary>
        public DateTime? trial_expire_in { get; set; }
    }

    /// <summary>
    /// Expiry dates kept as strings. The default is empty, not null.
    /// </summary>
    public class UserExpired
    {
        /// <summary>
        /// 缩略图算法软件
        /// </summary>
        public string ColorMatch_ExpirationTime { get; set; }=string.Empty;
    }
}
