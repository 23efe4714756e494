/*
 * Checks on a Unix system that AccessToken reflects the process's effective ids, supplementary
 * groups, capabilities, session and umask. Expected values come from /proc/self/status,
 * /proc/self/stat, /etc/passwd and /etc/group through the Status and Name helpers. The last test
 * pins a raw ACL byte buffer and parses it with ACL directly.
 */
using System;
using System.IO;
using System.Linq;
using SyleRia.Security;
using Xunit;

namespace SyleRia.Tests
{
	public class AccessTokenTests
	{
		/// <summary>The fields of a line of /proc/self/status.</summary>
		internal static string[] Status(string key)
		{
			// Matching on the key plus a colon picks only the line for that exact key, and First
			// throws if no such line exists.
			string line = File.ReadAllLines("/proc/self/status").First(l => l.StartsWith(key + ":"));
			// For example, a line of "Gid:\t100\t200\t200\t200" gives four fields, and index 1 is
			// the effective id.
			return line.Substring(key.Length + 1).Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>The name of an id in /etc/passwd or /etc/group.</summary>
		internal static string Name(string file, string id)
		{
			// Field 2 of a colon-separated passwd or group line is the numeric id and field 0 is
			// the name.
			return File.ReadAllLines(file).Select(l => l.Split(':')).First(f => f[2] == id)[0];
		}

		[Fact]
		public void ThreadTokenListsTheEffectiveAndSupplementaryGroups()
		{
			string gid = Status("Gid")[1];
			// The effective gid comes first, and it is removed from the supplementary list so it
			// is not expected twice.
			string[] expected = new[] { gid }.Concat(Status("Groups").Where(g => g != gid)).Select(g => Name("/etc/group", g)).ToArray();
			AccessToken token = AccessToken.OpenThreadToken();
			Group[] groups = token.Groups.Cast<Group>().ToArray();
			Assert.Equal(expected, groups.Select(g => g.SID.UserName));
			Assert.All(groups, g => Assert.Equal("Unix Group", g.SID.DomainName));
			Assert.All(groups, g => Assert.True(g.Enabled && g.EnabledByDefault && g.Mandatory));
			Assert.Equal(SidType.Group, groups[0].SID.Type);
			Assert.Equal(16, groups[0].SID.Size);
			Assert.Empty(token.RestrictedSIDs.Cast<Group>());
			// After Close the group list reads as null, and a second Close must not throw.
			token.Close();
			Assert.Null(token.Groups);
			token.Close();
		}

		[Fact]
		public void UserOwnerAndPrimaryGroupAreTheEffectiveIds()
		{
			string user = Name("/etc/passwd", Status("Uid")[1]);
			using(AccessToken token = AccessToken.OpenThreadToken())
			{
				Assert.Equal(user, token.User.UserName);
				Assert.Equal("Unix User", token.User.DomainName);
				Assert.Equal(SidType.User, token.User.Type);
				Assert.Equal(user, token.Owner.UserName);
				Assert.Equal(Name("/etc/group", Status("Gid")[1]), token.PrimaryGroup.UserName);
			}
		}

		[Fact]
		public void PrivilegesAreThePermittedCapabilitiesEnabledWhenEffective()
		{
			// CapPrm and CapEff are hexadecimal bitmasks.
			ulong permitted = Convert.ToUInt64(Status("CapPrm")[0], 16);
			ulong effective = Convert.ToUInt64(Status("CapEff")[0], 16);
			using(AccessToken token = AccessToken.OpenThreadToken())
			{
				Privilege[] privileges = token.Privileges.Cast<Privilege>().ToArray();
				// Each set bit i of the permitted mask must appear as a privilege whose LUID low
				// part is i, in ascending order. For example, a permitted mask of 0x5 expects
				// privileges 0 and 2.
				Assert.Equal(Enumerable.Range(0, 64).Where(i => 0 != (1 & permitted >> i)), privileges.Select(p => (int)p.LUID.LowPart));
				// A privilege is enabled exactly when its bit is set in the effective mask.
				Assert.All(privileges, p => Assert.Equal(0 != (1 & effective >> (int)p.LUID.LowPart), p.Enabled));
			}
		}

		[Fact]
		public void StatisticsAndSourceDescribeTheToken()
		{
			string stat = File.ReadAllText("/proc/self/stat");
			// The command name in parentheses may hold spaces, so fields are read after the last
			// ')'. Index 3 of the fields after it is the session id.
			uint session = uint.Parse(stat.Substring(stat.LastIndexOf(')') + 2).Split(' ')[3]);
			using(AccessToken first = AccessToken.OpenThreadToken())
			using(AccessToken second = AccessToken.OpenThreadToken())
			{
				TokenStatistics statistics = first.Statistics;
				Assert.Equal(first.Groups.Cast<Group>().Count(), statistics.GroupCount);
				Assert.Equal(first.Privileges.Cast<Privilege>().Count(), statistics.PrivilegeCount);
				Assert.Equal(TokenType.Primary, statistics.Type);
				// Two tokens opened one after the other must get distinct token ids.
				Assert.NotEqual(statistics.TokenId.LowPart, second.Statistics.TokenId.LowPart);
				Assert.Equal(session, first.Source.SourceIdentifier.LowPart);
			}
		}

		[Fact]
		public void DefaultDaclGivesWhatTheUmaskLeaves()
		{
			// Umask is written in octal.
			int umask = Convert.ToInt32(Status("Umask")[0], 8);
			// The read, write and execute bits 4, 2 and 1 each add a fixed mask, and these masks
			// are OR'd together.
			Func<int, uint> rights = bits => (0 != (bits & 4) ? 0x120089u : 0) | (0 != (bits & 2) ? 0x120116u : 0) | (0 != (bits & 1) ? 0x1200A0u : 0);
			using(AccessToken token = AccessToken.OpenThreadToken())
			{
				ACE[] aces = token.DefaultDACL.Cast<ACE>().ToArray();
				Assert.All(aces, a => Assert.IsType<AccessAllowedACE>(a));
				Assert.Equal(new[] { token.User.UserName, token.PrimaryGroup.UserName, "Everyone" }, aces.Select(a => a.SID.UserName));
				// For a umask of 022, the shifts give 7 for the owner and 5 for both the group and
				// Everyone. So the owner gets all three masks, and the others get the read and
				// execute masks.
				Assert.Equal(new[] { rights(~umask >> 6 & 7), rights(~umask >> 3 & 7), rights(~umask & 7) }, aces.Select(a => a.AccessMask));
			}
		}

		[Fact]
		public unsafe void AclReadsTheAcesItKnowsAndPassesOverOthers()
		{
			byte[] acl = {
				2, 0, 76, 0, 4, 0, 0, 0, // revision 2, size, four ACEs
				0, 0x03, 20, 0, 0x89, 0, 0x12, 0, 1, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, // allowed, object and container inherit, Everyone
				1, 0x08, 20, 0, 0, 0, 1, 0, 1, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0, // denied DELETE, inherit only
				9, 0, 8, 0, 0, 0, 0, 0, // a type that ACL doesn't know
				2, 0xC4, 20, 0, 0, 0, 4, 0, 1, 1, 0, 0, 0, 0, 0, 1, 0, 0, 0, 0 // audit WRITE_DAC, no propagate, success and failure
			};
			// The buffer is pinned so ACL can read it through a pointer.
			fixed(byte *p = acl)
			{
				ACL list = new ACL(p);
				ACE[] aces = list.Cast<ACE>().ToArray();
				AccessAllowedACE allowed = Assert.IsType<AccessAllowedACE>(aces[0]);
				Assert.Equal(0x120089u, allowed.AccessMask);
				Assert.True(allowed.ObjectInherit && allowed.ContainersInherit && !allowed.InheritOnly);
				Assert.Equal("Everyone", allowed.SID.UserName);
				Assert.Equal(SidType.WellKnownGroup, allowed.SID.Type);
				Assert.True(Assert.IsType<AccessDeniedACE>(aces[1]).InheritOnly);
				SystemAuditACE audit = Assert.IsType<SystemAuditACE>(aces[2]);
				Assert.Equal(0x40000u, audit.AccessMask);
				Assert.True(audit.NoPropagateInherit && audit.SuccessfulAccess && audit.FailedAccess && !audit.ObjectInherit);
				// Only three entries are counted, because the entry of unknown type is skipped.
				Assert.Equal(3, list.Count);
				list.Close();
				Assert.Equal(0, list.Count);
			}
		}
	}
}
