/*
 * Manages users, roles and permissions held in a SecurityDB, and checks passwords against stored
 * salted hashes. Most instance methods pass straight through to the db, and a subclass supplies
 * Save and Load. New users and changed passwords get a salt from CreateSalt that carries the
 * PBKDF2 marker. HashPassword picks the stretched or the single SHA-256 hash from that marker, so
 * CheckLogin compares against whichever scheme the stored salt names. GetPermissions merges a
 * user's direct permissions with those of each role that still exists.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using SELLELIN.Tools;
using log4net;

namespace SELLELIN.valreNo.CommBase.Security
{
    public abstract class SecurityMgr : ISecurityProvider
    {
        private static readonly ILog systemLog = LogManager.GetLogger("SystemLog");

        public static SecurityMgr Instance;

        /// <summary>
        /// One hasher, shared by every call that takes the single-hash path of HashPassword.
        /// </summary>
        static HashAlgorithm hashAlg = new SHA256Managed();

        /// <summary>
        /// Salts made by CreateSalt start with this marker: HashPassword then stretches the password
        /// with PBKDF2 (HMAC-SHA256). A stored salt without it keeps the single SHA-256 hash it was
        /// made with, so users stored before still log in.
        /// </summary>
        const string PBKDF2_MARKER = "pbkdf2:";
        /// <summary>
        /// The count is not stored with the salt, so changing it makes every existing stretched
        /// hash stop matching.
        /// </summary>
        const int PBKDF2_ITERATIONS = 10000;

        protected SecurityDB db;

        public abstract void Save();
        public abstract void Load();

        public SecurityMgr(SecurityDB db)
        {
            this.db = db;
        }

        public bool CheckPermission(string username, string perm)
        {
            return db.CheckPermission(username, perm);
        }

        public static string CreateSalt()
        {
            RNGCryptoServiceProvider rngCsp = new RNGCryptoServiceProvider();
            // 16 random bytes encode to 24 Base64 characters, so a new salt is the 7-character
            // marker plus 24 characters, 31 in all.
            byte[] saltInBytes = new byte[16];
            rngCsp.GetBytes(saltInBytes);
            return PBKDF2_MARKER + Convert.ToBase64String(saltInBytes);
        }

        public bool AddNewUser(string username, string password)
        {
            // Don't add existing username
            if (db.Users.ContainsKey(username))
            {
                return false;
            }

            User user = CreateUser(username, password);
            db.Users[user.Name] = user;
            return true;
        }

        public static User CreateUser(String username, String password)
        {
            String salt = CreateSalt();
            String hashedPass = HashPassword(password, salt);
            // The salt is kept beside the hash so CheckLogin can rebuild the same hash later.
            return new User(username, hashedPass, salt);
        }

        public User GetUser(string username)
        {
            User user = null;
            // An unknown name leaves user null, which is returned instead of an error.
            db.Users.TryGetValue(username, out user);
            return user;
        }

        public bool DeleteUser(String username)
        {
            return db.Users.Remove(username);
        }

        public bool AddPermission(Permission perm)
        {
           return db.AddPermission(perm);
        }

        public bool AddRole(Role role)
        {
            return db.AddRole(role);
        }                  

        public Role GetRole(string rolename)
        {
            Role role = null;
            db.Roles.TryGetValue(rolename, out role);
            return role;
        }

        public bool RenameRole(string oldName, string newName, string newDisp, bool overridePredefined)
        {
            return db.RenameRole(oldName, newName, newDisp, overridePredefined);
        }

        public bool DeleteRole(string rolename, bool overridePredefined)
        {            
            return db.DeleteRole(rolename, overridePredefined);
        }

        public bool AddRoleToUser(string username, string rolename)
        {            
            return db.AddRoleToUser(username, rolename);
        }

        public bool RemoveRoleFromUser(string username, string rolename)
        {
            return db.RemoveRoleFromUser(username, rolename);   
        }     
        
        public bool AddPermissionToRole(string rolename, string permname, bool overridePredefined)
        {            
            return db.AddPermissionToRole(rolename, permname, overridePredefined);
        }

        public bool RemovePermissionFromRole(string rolename, string perm, bool overridePredefined)
        {            
            return db.RemovePermissionFromRole(rolename, perm, overridePredefined);            
        }

        public bool AddPermissionToUser(string username, string permname)
        {
            return db.AddPermissionToUser(username, permname);
        }

        public bool RemovePermissionFromUser(string username, string perm)
        {
            return db.RemovePermissionFromUser(username, perm);                      
        }

        public Permission GetPermission(string permname)
        {
            Permission permission;
            db.Permissions.TryGetValue(permname, out permission);
            return permission;
        }

        public bool RenamePermission(string oldName, string newName, string newDisp)
        {
            return db.RenamePermission(oldName, newName, newDisp);
        }

        public bool DeletePermission(string permname)
        {
            return db.DeletePermission(permname);
        }

        public SecurityDB GetDB() 
        {
            return this.db;
        }        

        public static string HashPassword(String password, String salt)
        {
            if (salt.StartsWith(PBKDF2_MARKER, StringComparison.Ordinal))
            {
                // The text after the marker is the Base64 salt. The 32 derived bytes give a
                // 44-character Base64 hash, the same length as a SHA-256 digest on the older path.
                byte[] pbkdf2Salt = Convert.FromBase64String(salt.Substring(PBKDF2_MARKER.Length));
                using (Rfc2898DeriveBytes pbkdf2 = new Rfc2898DeriveBytes(password, pbkdf2Salt, PBKDF2_ITERATIONS, HashAlgorithmName.SHA256))
                {
                    return Convert.ToBase64String(pbkdf2.GetBytes(32));
                }
            }

            // On the older path, the UTF-8 password bytes are followed by the raw salt bytes and
            // hashed once. For password "ab" and a 16-byte salt, data is 18 bytes: 'a', 'b', then
            // the salt.
            int count = Encoding.UTF8.GetByteCount(password);
            byte[] saltInBytes = Convert.FromBase64String(salt);
            byte[] data = new byte[count + saltInBytes.Length];
            // Encodes all password.Length characters into exactly count bytes at the front of
            // data, leaving the tail for the salt copied next.
            Encoding.UTF8.GetBytes(password, 0, password.Length, data, 0);
            saltInBytes.CopyTo(data, count);

            byte[] hashedBytes = hashAlg.ComputeHash(data);
            return Convert.ToBase64String(hashedBytes);
        }

        public bool CheckLogin(String username, String password)
        {
            User user;
            // An unknown user fails the same way as a wrong password.
            if (!db.Users.TryGetValue(username, out user))
            {
                return false;
            }

            // Hashing with the stored salt picks the same scheme the stored hash was made with, so
            // older and stretched users are both checked correctly.
            return HashPassword(password, user.Salt) == user.HashedPassword;
        }

        public bool ChangePassword(String username, String newPassword)
        {
            User user;
            if (!db.Users.TryGetValue(username, out user))
            {
                return false;
            }

            // A fresh salt, so a user stored with the single hash moves to the stretched one.
            user.Salt = CreateSalt();
            // The salt is replaced first because the new hash must be made with it.
            user.HashedPassword = HashPassword(newPassword, user.Salt);
            return true;
        }

        /// <summary>
        /// Gets permissions from both the user's roles and the user's permissions.
        /// </summary>
        public Set<Permission> GetPermissions(String username)
        {
            Set<Permission> result = new Set<Permission>();
            // Unlike the role lookup below, the user and each permission name are looked up with
            // no presence check, so they are expected to exist.
            User user = db.Users[username];

            foreach (string permString in user.Permissions)
            {
                result.Add(db.Permissions[permString]);
            }

            foreach (string roleString in user.Roles)
            {
                Role role;
                // A role name the user still holds but the db no longer has is skipped rather than
                // failing the whole lookup.
                if (!db.Roles.TryGetValue(roleString, out role))
                    continue;
                foreach (string permString in role.Permissions)
                {
                    result.Add(db.Permissions[permString]);
                }
            }
            return result;
        }
    }
}
