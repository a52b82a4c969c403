/*
 * Declares the EmailUtil class with no members or behaviour.
 */
using System.Net.Mail;
using System.Web; 


namespace DM2WebLib
{
    public class EmailUtil
    {
	}
}
