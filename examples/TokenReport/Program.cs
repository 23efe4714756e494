/*
 * Opens the calling thread's access token and writes its parts to the console. These parts are the
 * user, owner, primary group, each group with its attribute flags, the number of restricted SIDs,
 * the privileges, the statistics, the source and the default DACL entries. Account turns every SID
 * into one line, and the using block disposes the token after the last line is written.
 */
using System;
using SyleRia.Security;

namespace TokenReport
{
	/// <summary>
	/// Prints a report of the calling thread's access token.
	/// </summary>
	public static class Program
	{
		/// <summary>
		/// Formats a SID as domain, backslash, name and its type in parentheses.
		/// </summary>
		private static string Account(SID sid)
		{
			return string.Format("{0}\\{1} ({2})", sid.DomainName, sid.UserName, sid.Type);
		}

		public static void Main()
		{
			using(AccessToken token = AccessToken.OpenThreadToken())
			{
				Console.WriteLine("User: {0}", Account(token.User));
				Console.WriteLine("Owner: {0}", Account(token.Owner));
				Console.WriteLine("Primary group: {0}", Account(token.PrimaryGroup));
				foreach(Group group in token.Groups)
				{
					Console.WriteLine("Group: {0} Enabled={1} EnabledByDefault={2} Mandatory={3} Owner={4} UseForDenyOnly={5} LogonId={6} Resource={7}",
						group.SID.UserName, group.Enabled, group.EnabledByDefault, group.Mandatory, group.Owner, group.UseForDenyOnly, group.LogonId, group.Resource);
				}
				// Only a count is printed, so the restricted SIDs are counted by walking the
				// enumeration.
				int cRestricted = 0;
				foreach(Group group in token.RestrictedSIDs)
				{
					++cRestricted;
				}
				Console.WriteLine("Restricted SIDs: {0}", cRestricted);
				foreach(Privilege privilege in token.Privileges)
				{
					// A privilege is shown by its LUID as high part and low part joined with a
					// colon, since no name is looked up.
					Console.WriteLine("Privilege: {0}:{1} Enabled={2}", privilege.LUID.HighPart, privilege.LUID.LowPart, privilege.Enabled);
				}
				TokenStatistics statistics = token.Statistics;
				Console.WriteLine("Statistics: TokenId={0} AuthenticationId={1} Type={2} GroupCount={3} PrivilegeCount={4}",
					statistics.TokenId.LowPart, statistics.AuthenticationId.LowPart, statistics.Type, statistics.GroupCount, statistics.PrivilegeCount);
				// Trailing NUL characters are trimmed so that padding in the source name is not
				// printed.
				Console.WriteLine("Source: {0} {1}", token.Source.SourceName.TrimEnd('\0'), token.Source.SourceIdentifier.LowPart);
				foreach(ACE ace in token.DefaultDACL)
				{
					// The concrete ACE class name shows whether the entry allows, denies or
					// audits, and the mask is named with file rights.
					Console.WriteLine("ACE: {0} {1} {2}", ace.GetType().Name, ace.SID.UserName, RightsTranslator.Translate(ace.AccessMask, RightsTranslator.ObjectClass.Files));
				}
			}
		}
	}
}
