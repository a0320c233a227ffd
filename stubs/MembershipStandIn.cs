// Stand-in for ASP.NET's SqlMembershipProvider, which needs SQL Server's aspnet_* stored procedures.
// A plain membership provider over PostgreSQL's aspnet_users / aspnet_membership tables (the same ones
// the model maps as db.Users / db.Memberships), reached with Npgsql through the provider connection string
// inside the EduDBContainer connection string. Passwords are kept as base64 SHA-256 of salt + password.
// Only the members the application calls are given: ValidateUser, CreateUser, GetUser(name, online), ChangePassword.
using System;
using System.Configuration;
using System.Data.Entity.Core.EntityClient;
using System.Security.Cryptography;
using System.Text;
using System.Web.Security;
using Npgsql;

namespace Stubs
{
    public class MembershipStandInProvider : MembershipProvider
    {
        static NpgsqlConnection Open()
        {
            string ef = ConfigurationManager.ConnectionStrings["EduDBContainer"].ConnectionString;
            NpgsqlConnection conn = new NpgsqlConnection(new EntityConnectionStringBuilder(ef).ProviderConnectionString);
            conn.Open();
            return conn;
        }

        static NpgsqlCommand Command(NpgsqlConnection conn, string sql, params object[] values)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, conn);
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return cmd;
        }

        static string Hash(string salt, string password)
        {
            using (SHA256 sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password)));
        }

        static string NewSalt()
        {
            byte[] salt = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                rng.GetBytes(salt);
            return Convert.ToBase64String(salt);
        }

        /// <summary>
        /// Only the salted hash is compared. There is no approval or lockout check, no count of
        /// failed attempts and no last-login update, unlike SqlMembershipProvider, which does all
        /// of these.
        /// </summary>
        public override bool ValidateUser(string username, string password)
        {
            using (NpgsqlConnection conn = Open())
            using (NpgsqlDataReader r = Command(conn, "select m.password, m.passwordsalt from aspnet_membership m join aspnet_users u on u.userid = m.userid where u.username = @p0", username).ExecuteReader())
                return r.Read() && r.GetString(0) == Hash(r.GetString(1), password ?? "");
        }

        /// <summary>
        /// passwordQuestion, passwordAnswer, isApproved and providerUserKey are ignored, the key is
        /// always a new Guid, and no length, strength or unique-email rule is applied.
        /// SqlMembershipProvider stores these values and enforces its configured rules.
        /// </summary>
        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            if (string.IsNullOrEmpty(password))
            {
                status = MembershipCreateStatus.InvalidPassword;
                return null;
            }
            using (NpgsqlConnection conn = Open())
            {
                if (Command(conn, "select count(*) from aspnet_users where username = @p0", username).ExecuteScalar().ToString() != "0")
                {
                    status = MembershipCreateStatus.DuplicateUserName;
                    return null;
                }
                Guid id = Guid.NewGuid();
                DateTime now = DateTime.Now;
                string salt = NewSalt();
                using (NpgsqlTransaction tx = conn.BeginTransaction())
                {
                    Command(conn, "insert into aspnet_users (userid, username, lastactivitydate) values (@p0, @p1, @p2)", id, username, now).ExecuteNonQuery();
                    Command(conn, "insert into aspnet_membership (userid, password, passwordsalt, email, createdate) values (@p0, @p1, @p2, @p3, @p4)",
                        id, Hash(salt, password), salt, email, now).ExecuteNonQuery();
                    tx.Commit();
                }
            }
            status = MembershipCreateStatus.Success;
            return GetUser(username, false);
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            using (NpgsqlConnection conn = Open())
            {
                if (userIsOnline)
                    Command(conn, "update aspnet_users set lastactivitydate = @p0 where username = @p1", DateTime.Now, username).ExecuteNonQuery();
                using (NpgsqlDataReader r = Command(conn, "select u.userid, m.email, m.createdate, u.lastactivitydate from aspnet_users u join aspnet_membership m on m.userid = u.userid where u.username = @p0", username).ExecuteReader())
                {
                    if (!r.Read()) return null;
                    // The user is always reported approved and not locked out, with MinValue for
                    // last login, last password change and last lockout. SqlMembershipProvider
                    // reads these from the stored row.
                    return new MembershipUser(Name, username, r.GetGuid(0), r.IsDBNull(1) ? null : r.GetString(1), null, null, true, false,
                        r.GetDateTime(2), DateTime.MinValue, r.IsDBNull(3) ? DateTime.MinValue : r.GetDateTime(3), DateTime.MinValue, DateTime.MinValue);
                }
            }
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            // No length or strength rule is applied to the new password, unlike
            // SqlMembershipProvider, which checks MinRequiredPasswordLength.
            if (string.IsNullOrEmpty(newPassword) || !ValidateUser(username, oldPassword)) return false;
            string salt = NewSalt();
            using (NpgsqlConnection conn = Open())
                return Command(conn, "update aspnet_membership set password = @p0, passwordsalt = @p1 where userid = (select userid from aspnet_users where username = @p2)",
                    Hash(salt, newPassword), salt, username).ExecuteNonQuery() == 1;
        }

        /// <summary>
        /// These settings throw NotSupportedException, where SqlMembershipProvider returns its
        /// configured values. Anything that reads them through the Membership class therefore
        /// throws.
        /// </summary>
        public override string ApplicationName { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public override bool EnablePasswordReset { get { throw new NotSupportedException(); } }
        public override bool EnablePasswordRetrieval { get { throw new NotSupportedException(); } }
        public override int MaxInvalidPasswordAttempts { get { throw new NotSupportedException(); } }
        public override int MinRequiredNonAlphanumericCharacters { get { throw new NotSupportedException(); } }
        public override int MinRequiredPasswordLength { get { throw new NotSupportedException(); } }
        public override int PasswordAttemptWindow { get { throw new NotSupportedException(); } }
        public override MembershipPasswordFormat PasswordFormat { get { throw new NotSupportedException(); } }
        public override string PasswordStrengthRegularExpression { get { throw new NotSupportedException(); } }
        public override bool RequiresQuestionAndAnswer { get { throw new NotSupportedException(); } }
        public override bool RequiresUniqueEmail { get { throw new NotSupportedException(); } }
        /// <summary>
        /// The remaining operations throw NotSupportedException; SqlMembershipProvider carries them
        /// out.
        /// </summary>
        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer) { throw new NotSupportedException(); }
        public override bool DeleteUser(string username, bool deleteAllRelatedData) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords) { throw new NotSupportedException(); }
        public override int GetNumberOfUsersOnline() { throw new NotSupportedException(); }
        public override string GetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline) { throw new NotSupportedException(); }
        public override string GetUserNameByEmail(string email) { throw new NotSupportedException(); }
        public override string ResetPassword(string username, string answer) { throw new NotSupportedException(); }
        public override bool UnlockUser(string userName) { throw new NotSupportedException(); }
        public override void UpdateUser(MembershipUser user) { throw new NotSupportedException(); }
    }
}
