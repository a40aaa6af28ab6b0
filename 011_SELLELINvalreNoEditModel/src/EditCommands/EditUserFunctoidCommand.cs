/*
 * Creates or overwrites a user functoid in the config by name as an undoable command. DoIt stores
 * a clone of the held functoid and remembers any previous entry; UndoIt restores that entry or
 * removes the name. FunctoidManager is refreshed with the whole dictionary after every change. A
 * lock on the functoid name is taken at construction.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using SELLELIN.valreNo.EditModel.Comm;
using SELLELIN.valreNo.EditModel.Functoids;
using SELLELIN.valreNo.EditModel.Security;

namespace SELLELIN.valreNo.EditModel.EditCommands
{
    public class EditUserFunctoidCommand : EditCommand
    {
        #region Private members

        private UserFunctoid uf;
        /// <summary>
        /// Captured by DoIt; stays null when no functoid had this name. It is not exported, so
        /// UndoIt depends on DoIt having run on this same instance.
        /// </summary>
        private UserFunctoid oldFunctoid;

        #endregion

        #region Properties

        public UserFunctoid UserFunctoid
        {
            get { return uf; }
        }

        /// <summary>
        /// Set by DoIt to true when the name was not present before.
        /// </summary>
        public bool Created { get; private set; }

        #endregion

        #region Constructors

        public EditUserFunctoidCommand(int configVersion, UserFunctoid uf)
            : base(configVersion)
        {
            this.uf = uf;

            this.locks.Add(new Lock(LockType.Functoid, uf.Name));
        }

        public EditUserFunctoidCommand(IConfigObjectFactory factory, XmlElement elem)
            : base(elem)
        {
            XmlElement ufElem = (XmlElement)elem.SelectSingleNode("UserFunctoid");
            uf = new UserFunctoid(factory, ufElem);
        }

        #endregion

        #region Public functions

        public override XmlElement Export(XmlDocument doc)
        {
            XmlElement elem = base.Export(doc);
            elem.SetAttribute("Type", "EditUserFunctoidCommand");

            elem.AppendChild(uf.Export(doc));

            return elem;
        }

        public override bool CheckPermissions(string username, ISecurityProvider provider, Config config)
        {
            return provider.CheckPermission(username, Permission.EDIT.Name);
        }

        #endregion

        #region Protected functions

        protected override CommandResponse DoIt(string username, Config config, bool redo)
        {
            bool exists = config.UserFunctoids.TryGetValue(uf.Name, out oldFunctoid);

            // Storing a clone keeps the config entry separate from the command's own object.
            config.UserFunctoids[uf.Name] = (UserFunctoid)uf.Clone();
            FunctoidManager.Instance.UpdateUserFunctoids(config.UserFunctoids);

            if (exists)
            {
                SysAuditLog(username + " edited user functoid " + uf.Name);
            }
            else
            {
                SysAuditLog(username + " created user functoid " + uf.Name);
            }

            Created = !exists;

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        protected override CommandResponse UndoIt(string username, Config config)
        {
            // A non-null previous functoid means the command edited an existing entry, so that
            // entry is put back; otherwise the created entry is removed.
            if (oldFunctoid != null)
            {
                config.UserFunctoids[uf.Name] = oldFunctoid;
                FunctoidManager.Instance.UpdateUserFunctoids(config.UserFunctoids);

                SysAuditLog(username + " undid edit of user functoid " + uf.Name);
            }
            else
            {
                config.UserFunctoids.Remove(uf.Name);
                FunctoidManager.Instance.UpdateUserFunctoids(config.UserFunctoids);

                SysAuditLog(username + " undid creation of user functoid " + uf.Name);
            }

            return new CommandResponse(CmdId, CommandResponse.CommandStatus.Success);
        }

        #endregion
    }
}
