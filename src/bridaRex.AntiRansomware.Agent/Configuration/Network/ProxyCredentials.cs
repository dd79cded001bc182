using System.ComponentModel;

namespace bridaRex.AntiRansomware.Agent.Configuration.Network
{
    /// <summary>
    /// ExpandableObjectConverter lets a property grid show the credentials as a nested, expandable
    /// object.
    /// </summary>
    [TypeConverter(typeof(ExpandableObjectConverter))]
    public class ProxyCredentials
    {
        /// <summary>
        /// RefreshProperties.All makes a property grid refresh every property after this value
        /// changes.
        /// </summary>
        [DisplayName("Domain")]
        [RefreshProperties(RefreshProperties.All)]
        public string Domain { get; set; }

        /// <summary>
        /// 	Gets or sets the name of the user.
        /// </summary>
        /// <value>The name of the user.</value>
        [DisplayName("User name")]
        [RefreshProperties(RefreshProperties.All)]
        public string UserName { get; set; }

        /// <summary>
        /// 	Gets or sets the password.
        /// </summary>
        /// <value>The password.</value>
        [PasswordPropertyText(true)]
        public string Password { get; set; }


        public override string ToString()
        {
            return (string.IsNullOrWhiteSpace(Domain) ? "" : Domain + "\\") + UserName;
        }
    }
}
