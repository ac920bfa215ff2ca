/*
 * Operator account record serialized through its private fields, so the data names are the field
 * names, such as userId and _userRoleId, while the public properties only read and write those
 * fields.
 */
using System.Runtime.Serialization;

namespace Garvifen.BusinessObjects.User
{
    [DataContract(Namespace = "")]
    public class User
    {
        /// <summary>
        /// The only member always written; the others are left out when null.
        /// </summary>
        [DataMember]
        int userId;

        /// <summary>
        /// Фамилия имя отчество
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        string userName;

        /// <summary>
        /// Логин для друга
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        string userLogin;

        /// <summary>
        /// Пароль
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        string userPassword;

        /// <summary>
        /// Майл
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        string userMail;

        /// <summary>
        /// Группа настроек для оператора
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        int? userGroupProfileId;

        /// <summary>
        /// Nullable, so an unset choice is kept apart from false and is not written at all.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        bool? _needToSendEncashmentCheckToEmail;

        [DataMember(EmitDefaultValue = false)]
        int? _userRoleId;

        public User() { }

        /// <summary>
        /// Sets id, name, login and password; mail, group profile, the encashment-check flag and
        /// role id stay null.
        /// </summary>
        public User(int userId, string userName, string userLogin, string userPassword)
        {
            this.userId = userId;
            this.userName = userName;
            this.userLogin = userLogin;
            this.userPassword = userPassword;
        }

        /// <summary>
        /// Renaming these properties leaves the serialized form unchanged, but renaming a backing
        /// field changes its data name and breaks readers of existing data.
        /// </summary>
        public int UserID
        {
            get { return userId; }
            set { userId = value; }
        }

        public string UserName
        {
            get { return userName; }
            set { userName = value; }
        }

        public string UserLogin
        {
            get { return userLogin; }
            set { userLogin = value; }
        }

        public string UserPassword
        {
            get { return userPassword; }
            set { userPassword = value; }
        }

        public string UserMail
        {
            get { return userMail; }
            set { userMail = value; }
        }

        public int? UserGroupProfileId
        {
            get { return userGroupProfileId; }
            set { userGroupProfileId = value; }
        }

        public bool? NeedToSendEncashmentCheckToEmail
        {
            get { return _needToSendEncashmentCheckToEmail; }
            set { _needToSendEncashmentCheckToEmail = value; }
        }

        public int? UserRoleId
        {
            get { return _userRoleId; }
            set { _userRoleId = value; }
        }
    }
}
