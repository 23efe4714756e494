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
			string line = File.ReadAllLines("/proc/self/status").First(l => l.StartsWith(key + ":"));
			return line.Substring(key.Length + 1).Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
		}

		/// <summary>The name of an id in /etc/passwd or /etc/group.</summary>
		internal static string Name(string file, string id)
		{
			return File.ReadAllLines(file).Select(l => l.Split(':')).First(f => f[2] == id)[0];
		}

		[Fact]
		public void ThreadTokenListsTheEffectiveAndSupplementaryGroups()
		{
			string gid = Status("Gid")[1];
			string[] expected = new[] { gid }.Concat(Status("Groups").Where(g => g != gid)).Select(g => Name("/etc/group", g)).ToArray();
			AccessToken token = AccessToken.OpenThreadToken();
			Group[] groups = token.Groups.Cast<Group>().ToArray();
			Assert.Equal(expected, groups.Select(g => g.SID.UserName));
			Assert.All(groups, g => Assert.Equal("Unix Group", g.SID.DomainName));
			Assert.All(groups, g => Assert.True(g.Enabled && g.EnabledByDefault && g.Mandatory));
			Assert.Equal(SidType.Group, groups[0].SID.Type);
			Assert.Equal(16, groups[0].SID.Size);
			Assert.Empty(token.RestrictedSIDs.Cast<Group>());
			token.Close();
			Assert.Null(token.Groups);
			token.Close();
		}
	}
}
