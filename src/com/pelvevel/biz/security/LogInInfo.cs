/*
 * Reads the signed-in user from the security layer and tells whether the current request path
 * points to a public share.
 */
using DM2WebDB;
using CvEntitiesMsg;
using DM2DNX.Log;
using DM2DNX.Utils;
using DM2WebLib.Defines;
using DM2WebLib.DM2Cache;
using DM2WebLib.Utils;
using DM2WebLib.Web;
using DM2WebLib.Web.Authentication;
using DM2WebLib.Web.Utility;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Xml.Serialization;
using com.pelvevel.biz.legacy;

namespace com.pelvevel.biz.security
{
    public class LogInInfo
    {
       
       /// <summary>
       /// Always returns true, even when no user is found; in that case the outputs stay null, 0
       /// and null, so callers must check the values.
       /// </summary>
       public  static bool GetLoggedInUserInfo(out string userGUID, out int userId, out string userName)
        {
            userGUID = null;
            userId = 0;
            userName = null;
            UserEntity userInfo;
            LogInInfo.GetLoggedInUserInfo(out userInfo);
            if (userInfo != null)
            {
                userGUID = userInfo.userGUID;
                userId = userInfo.userId;
                userName = userInfo.userName;
            }
            return true;
        }

        /// <summary>
        /// The result can be null, and the three-output overload handles that case.
        /// </summary>
        public static void GetLoggedInUserInfo(out UserEntity user)
        {
            user = (new dmSecurity()).GetLoggedInUserInfo();
        }

        
        /// <summary>
        /// True only when there is a current context with a request whose path contains
        /// "/publicshare/" in any letter case, as in "/api/PublicShare/x"; "/publicshare" without
        /// the trailing slash gives false.
        /// </summary>
        public static bool IsPublicShareURI()
        {
            bool isShareURI = false;
            if (DM2DNXWebBusiness.Web.HttpContext.Current != null && DM2DNXWebBusiness.Web.HttpContext.Current.Request != null && DM2DNXWebBusiness.Web.HttpContext.Current.Request.Path != null)
            {
                if (DM2DNXWebBusiness.Web.HttpContext.Current.Request.Path.HasValue )
                {
                    string path = DM2DNXWebBusiness.Web.HttpContext.Current.Request.Path.Value ;
                    if (!string.IsNullOrWhiteSpace(path) && path.ToLower().Contains("/publicshare/") == true)
                    {
                        isShareURI = true;
                    }
                }
            }
            return isShareURI;
        }
        
    }
}
