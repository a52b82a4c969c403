using System;
using System.Collections.Generic;

namespace CvEntitiesMsg
{
    /// <summary>
    /// The entity a request is about: a subclient, optionally one user of it.
    /// </summary>
    public class GenericEntity
    {
        public int subclientId;
        public int applicationId;
        public string userGUID;
    }

    public class ClientEntity
    {
        public int clientId;
        public string clientName;
        public string clientGUID;
        public string hostName;
    }

    public class UserEntity
    {
        public int userId;
        public string userName;
        public string userGUID;
    }

    /// <summary>
    /// Users resolved by SMTP address (request: smtpAddress only; reply: with guid and name).
    /// </summary>
    public class CvEventUsers
    {
        public List<CvEventUser> users;
    }

    public class CvEventUser
    {
        public string smtpAddress;
        public string userGuid;
        public string displayName;
    }

    /// <summary>
    /// The web server's WhoAmI reply.
    /// </summary>
    public class ProcessingInstructionInfo
    {
        public UserEntity user;
    }

    public class GroupList
    {
        public List<int> groupIds;
    }

    public enum EntityType
    {
        NONE = 0,
        USER = 1
    }
}
