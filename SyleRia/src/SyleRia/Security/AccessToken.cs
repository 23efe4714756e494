using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace SyleRia.Security
{
  /// <summary>
  /// This class implements basic encapsulation of access token.
  /// </summary>
	public partial class AccessToken : IDisposable 
	{
		private unsafe void *m_hToken;
		private SID m_user;
		private GroupList m_groups;
		private PrivilegeList m_privileges;
		private SID m_owner;
		private SID m_primaryGroup;
		private ACL m_defaultDACL;
		private TokenSource m_source;
		private TokenStatistics m_statistics;
		private GroupList m_restrictedSIDs;

		/// <summary>
		/// All cached views start empty and are filled in on first use by their properties. The
		/// token handle belongs to this instance.
		/// </summary>
		private unsafe AccessToken(void *hToken)
		{
			m_hToken = hToken;
			m_user = null;
			m_groups = null;
			m_privileges = null;
			m_owner = null;
			m_primaryGroup = null;
			m_defaultDACL = null;
			m_source = null;
			m_statistics = null;
      m_restrictedSIDs = null;
		}

		/// <summary>
		/// The handle is closed only when it is non-null, and it is then nulled, so the handle is
		/// never closed twice by repeated calls.
		/// </summary>
		public unsafe void Close()
		{
			if(null != m_hToken)
			{
				Module.CloseHandle(m_hToken);
				m_hToken = null;
			}
			Module.DisposeAndNull(ref m_user);
			Module.DisposeAndNull(ref m_groups);
			Module.DisposeAndNull(ref m_owner);
			Module.DisposeAndNull(ref m_primaryGroup);
			Module.DisposeAndNull(ref m_defaultDACL);
      Module.DisposeAndNull(ref m_restrictedSIDs);
		}

		public virtual void Dispose()
		{
			Close();
		}

		/// <summary>
		/// Opens the calling thread's token for query, or returns null when it cannot be opened.
		/// </summary>
		public static unsafe AccessToken OpenThreadToken()
		{
			void *hToken;
			// 0x18 is TOKEN_QUERY | TOKEN_QUERY_SOURCE. The token is opened as self, with the
			// process's own security context.
			if(0 == Module.OpenThreadToken(Module.GetCurrentThread(), 0x18, 1, &hToken))
			{
				return null;
			}
			return new AccessToken(hToken);
		}

		private unsafe delegate T InformationReader<T>(byte *info);

		/// <summary>
		/// Calls GetTokenInformation twice, first to learn the size and then into a buffer of that
		/// size, which read turns into the result. Returns null when the call fails.
		/// </summary>
		private unsafe T _get_information<T>(int infoClass, InformationReader<T> read) where T : class
		{
			uint cb = 0;
			Module.GetTokenInformation(m_hToken, infoClass, null, 0, &cb);
			byte[] buffer = new byte[cb];
			fixed(byte *p = buffer)
			{
				if(0 == Module.GetTokenInformation(m_hToken, infoClass, p, cb, &cb))
				{
					return null;
				}
				return read(p);
			}
		}

		private unsafe GroupList _get_groups(int infoClass)
		{
			// TOKEN_GROUPS: the DWORD GroupCount, then the SID_AND_ATTRIBUTES array at pointer
			// alignment.
			return _get_information(infoClass, p => new GroupList(*(int *)p, (_SID_AND_ATTRIBUTES *)(p + sizeof(void *))));
		}

		/// <summary>
		/// A list of groups to which current access token refers to
		/// 	current GroupList includes restricted groups and doesn't 
		/// 	include SIDs disabled by TOKEN_FLAGS_DONT_USE_RESTRICTED_SIDS
		/// 	in case CreateRestrictedToken is used.
		/// </summary>
		public GroupList Groups
		{
			get
			{
				if (null == m_groups)
				{
					// Information class 2 is TokenGroups. The result is cached, so later changes
					// to the token are not reflected.
					m_groups = _get_groups(2 /*TokenGroups*/);
				}
				return m_groups;
			}
		}

		/// <summary>
		/// A list of restricted groups to which current access token refers to
		/// </summary>
		public GroupList RestrictedSIDs
		{
			get
			{
				if (null == m_restrictedSIDs)
				{
					// Information class 11 is TokenRestrictedSids. For a token without
					// restrictions this may be an empty list.
					m_restrictedSIDs = _get_groups(11 /*TokenRestrictedSids*/);
				}
				return m_restrictedSIDs;
			}
		}

		/// <summary>
		/// The user of the token.
		/// </summary>
		public unsafe SID User
		{
			get
			{
				if (null == m_user)
				{
					// Information class 1 is TokenUser: a SID_AND_ATTRIBUTES, whose SID comes first.
					m_user = _get_information(1 /*TokenUser*/, p => new SID(*(void **)p));
				}
				return m_user;
			}
		}

		/// <summary>
		/// The default owner of objects that the token creates.
		/// </summary>
		public unsafe SID Owner
		{
			get
			{
				if (null == m_owner)
				{
					// Information class 4 is TokenOwner: a PSID.
					m_owner = _get_information(4 /*TokenOwner*/, p => new SID(*(void **)p));
				}
				return m_owner;
			}
		}

		/// <summary>
		/// The default primary group of objects that the token creates.
		/// </summary>
		public unsafe SID PrimaryGroup
		{
			get
			{
				if (null == m_primaryGroup)
				{
					// Information class 5 is TokenPrimaryGroup: a PSID.
					m_primaryGroup = _get_information(5 /*TokenPrimaryGroup*/, p => new SID(*(void **)p));
				}
				return m_primaryGroup;
			}
		}

		/// <summary>
		/// The privileges that the token holds.
		/// </summary>
		public unsafe PrivilegeList Privileges
		{
			get
			{
				if (null == m_privileges)
				{
					// Information class 3 is TokenPrivileges: the DWORD PrivilegeCount, then the
					// LUID_AND_ATTRIBUTES entries at offset 4.
					m_privileges = _get_information(3 /*TokenPrivileges*/, p => new PrivilegeList(*(int *)p, (_LUID_AND_ATTRIBUTES *)(p + 4)));
				}
				return m_privileges;
			}
		}

		/// <summary>
		/// The DACL given to objects that the token creates without a security descriptor.
		/// </summary>
		public unsafe ACL DefaultDACL
		{
			get
			{
				if (null == m_defaultDACL)
				{
					// Information class 6 is TokenDefaultDacl: a PACL.
					m_defaultDACL = _get_information(6 /*TokenDefaultDacl*/, p => new ACL(*(void **)p));
				}
				return m_defaultDACL;
			}
		}

		/// <summary>
		/// The source of the token.
		/// </summary>
		public unsafe TokenSource Source
		{
			get
			{
				if (null == m_source)
				{
					// Information class 7 is TokenSource.
					m_source = _get_information(7 /*TokenSource*/, p => new TokenSource((_TOKEN_SOURCE *)p));
				}
				return m_source;
			}
		}

		/// <summary>
		/// The statistics of the token.
		/// </summary>
		public unsafe TokenStatistics Statistics
		{
			get
			{
				if (null == m_statistics)
				{
					// Information class 10 is TokenStatistics.
					m_statistics = _get_information(10 /*TokenStatistics*/, p => new TokenStatistics((_TOKEN_STATISTICS *)p));
				}
				return m_statistics;
			}
		}
	}

  /// <summary>
  /// This class implements basic encapsulation of list of groups.
  /// It's used to encapsulate results of AccessToken.Groups and 
  /// AccessToken.RestrictedSIDs properties.
  /// </summary>
	public class GroupList : IEnumerable, IDisposable 
	{
		private ArrayList m_groups;
		/// <summary>
		/// groups is read as SID_AND_ATTRIBUTES elements (the SID pointer, then the attributes),
		/// whatever the pointer size.
		/// </summary>
		public unsafe GroupList(int cGroups, _SID_AND_ATTRIBUTES *groups)
		{
			m_groups = new ArrayList(cGroups);
			for(int i = 0; i < cGroups; ++i)
			{
				m_groups.Add(new Group(new SID(groups[i].Sid), groups[i].Attributes));
			}
		}
		/// <summary>
		/// Disposes each Group and drops the list. The null check means later calls do nothing.
		/// </summary>
		public void Close()
		{
			if(null != m_groups)
			{
				Module.DisposeAll(m_groups);
				m_groups.Clear();
				m_groups = null;
			}
		}
		public virtual void Dispose()
		{
			Close();
		}

		public virtual IEnumerator GetEnumerator()
		{
			return new stlsoft.dotnetstl_project.ArrayListEnumerator(m_groups);
		}
	}

	public class ACL : IEnumerable, IDisposable 
	{
		private uint	m_revision;
		private ArrayList m_aces;

		/// <summary>
		/// Reads the ACL header and each ACE of a type it knows. An ACE of another type is passed
		/// over.
		/// </summary>
		public unsafe ACL(void *pacl)
		{
			byte *ace;
			int cAces;
			// AclRevision is the byte at 0 and AceCount the ushort at 4. The first ACE follows the
			// 8-byte header.
			m_revision = ((byte *)pacl)[0];
			cAces = *(ushort *)((byte *)pacl + 4);
			m_aces = new ArrayList(cAces);
			ace = (byte *)pacl + 8;
			for(int i = 0; i < cAces; ++i)
			{
				// AceType is the byte at 0 and AceSize the ushort at 2.
				switch(ace[0])
				{
					case 0 /*ACCESS_ALLOWED_ACE_TYPE*/:
						m_aces.Add(new AccessAllowedACE(ace));
						break;
					case 1 /*ACCESS_DENIED_ACE_TYPE*/:
						m_aces.Add(new AccessDeniedACE(ace));
						break;
					case 2 /*SYSTEM_AUDIT_ACE_TYPE*/:
						m_aces.Add(new SystemAuditACE(ace));
						break;
				}
				ace += *(ushort *)(ace + 2);
			}
		}
		/// <summary>
		/// The list is cleared but kept, so a second call finds nothing to dispose.
		/// </summary>
		public void Close()
		{
			Module.DisposeAll(m_aces);
			m_aces.Clear();
		}
		public virtual void Dispose()
		{
			Close();
		}

		public virtual IEnumerator GetEnumerator()
		{
			return new stlsoft.dotnetstl_project.ArrayListEnumerator(m_aces);
		}

		public int Count
		{
			get
			{
				return m_aces.Count;
			}
		}
	}

  /// <summary>
  /// Encapsulated version of Windows LUID structure.
  /// </summary>
	public struct LUID 
	{
		public uint LowPart;
		public int HighPart;

		/// <summary>
		/// Reads LowPart and then HighPart, in the order of the Win32 LUID layout.
		/// </summary>
		public unsafe void Assign(_LUID *rhs)
		{
			LowPart = (uint)((int *)rhs)[0];
			HighPart = ((int *)rhs)[1];
		}
		public void Assign(ref LUID rhs)
		{
			LowPart = rhs.LowPart;
			HighPart = rhs.HighPart;
		}
	}


  /// <summary>
  /// This class implements basic encapulation of TokenStatistics structure
  /// that is used as result of AccessToken.Statistics property.
  /// </summary>
  public class TokenStatistics
  {
		private LUID m_TokenId;
		private LUID m_AuthenticationId;
		private TokenType m_Type;
		private TokenImpersonationLevel m_ImpersonationLevel;
		private int m_DynamicCharged;
		private int m_DynamicAvailable;
		private int m_GroupCount;
		private int m_PrivilegeCount;
		private LUID m_ModifiedId;

    /// <summary>
    /// Creates an instance of TokenStatistics and initializes it from
    /// TokenStatistics structure obtained using GetTokenInformation Win32 API.
    /// </summary>
    /// <param name="ts">
    /// TokenStatistics structure obtained using GetTokenInformation Win32 API
    /// </param>
		public unsafe TokenStatistics(_TOKEN_STATISTICS *ts)
		{
			m_TokenId = default(LUID);
			m_AuthenticationId = default(LUID);
			m_ModifiedId = default(LUID);
			m_TokenId.Assign((_LUID *)ts);
			m_AuthenticationId.Assign((_LUID *)((byte *)ts + 8));
			// TokenType and TokenImpersonationLevel use the same numbering as the native enums, so
			// a plain cast keeps the values.
			m_Type = (TokenType)((int *)ts)[6];
			m_ImpersonationLevel = (TokenImpersonationLevel)((int *)ts)[7];
			m_DynamicCharged = ((int *)ts)[8];
			m_DynamicAvailable = ((int *)ts)[9];
			m_GroupCount = ((int *)ts)[10];
			m_PrivilegeCount = ((int *)ts)[11];
			m_ModifiedId.Assign((_LUID *)((byte *)ts + 48));
		}
		/// <summary>
		/// Returns the local identifier for the access token. This value uniquely 
		/// identifies the access token during its life time.
		/// </summary>
		public LUID TokenId
		{
			get
			{
				return m_TokenId;
			}
		}
		/// <summary>
		/// Returns the authentication identifier for the logon session associated with 
		/// the access token. This value is the same for all process that a user logs 
		/// on interactively. It allows a resource manager to store resources, such as 
		/// window stations, so they are accessible to all the processes of a user.
		/// </summary>
		public LUID AuthenticationId
		{
			get
			{
				return m_AuthenticationId;
			}
		}
		/// <summary>
		/// Indicates the TokenType value. The lsit of possible values:
    /// TokenImpersonation, TokenPrimary
		/// </summary>
		public TokenType Type
		{
			get
			{
				return m_Type;
			}
		}
		/// <summary>
		/// Indicates the TokenImpersonationLevel value. The list of possible values:
    /// SecurityAnonymous, SecurityIdentification, SecurityImpersonation, SecurityDelegation
		/// </summary>
		public TokenImpersonationLevel ImpersonationLevel
		{
			get
			{
				return m_ImpersonationLevel;
			}
		}
		/// <summary>
		/// Currently not used by system. Indicates the amount of dynamic memory in 
		/// bytes that are charged to the process for the held copies of the group,
		/// privilege and default dacl information for the token.
		/// </summary>
    /// <remarks>Reserved for system use.</remarks>
		public int DynamicCharged
		{
			get
			{
				return m_DynamicCharged;
			}
		}
		/// <summary>
		/// Currently not used by system. Indicates the amount of memory currently 
		/// allocated to the process for the token.
		/// </summary>
    /// <remarks>Reserved for system use.</remarks>
		public int DynamicAvailable
		{
			get
			{
				return m_DynamicAvailable;
			}
		}
		/// <summary>
		/// Indicates the number of groups the access token contains. That number does 
		/// not include restricted SIDs and groups disabled by TOKEN_FLAGS_DONT_USE_RESTRICTED_SIDS 
		/// flag of CreateRestrictedToken function.
		/// </summary>
		public int GroupCount
		{
			get
			{
				return m_GroupCount;
			}
		}
		/// <summary>
		/// Indicates the number of privileges held by the access token.
		/// </summary>
		public int PrivilegeCount
		{
			get
			{
				return m_PrivilegeCount;
			}
		}
		/// <summary>
		/// Currently not used by system. Indicates the LUID for the current attached 
		/// memory segment.
		/// </summary>
    /// <remarks>Reserved for system use.</remarks>
		public LUID ModifiedId
		{
			get
			{
				return m_ModifiedId;
			}
		}
	}

  /// <summary>
  /// This class implements basic encapsulation of privilege list.
  /// </summary>
	public class PrivilegeList : IEnumerable
	{
		private ArrayList m_privileges;

    /// <summary>
    /// Creates an instance of object that encapsulates list of privileges.
    /// Used for AccessToken.Privileges property.
    /// </summary>
    /// <param name="cPrivileges">Number of privileges</param>
    /// <param name="privileges">An array of privileges</param>
		public unsafe PrivilegeList(int cPrivileges, _LUID_AND_ATTRIBUTES *privileges)
		{
			m_privileges = new ArrayList(cPrivileges);

			if(0 < cPrivileges)
			{
				uint i;
				_LUID_AND_ATTRIBUTES *p;
				p = privileges;
				for(i = (uint)cPrivileges; i > 0; --i)
				{
					LUID luid;
					luid = default(LUID);
					luid.Assign((_LUID *)p);
					// Each entry is 12 bytes: an 8-byte LUID followed by 4 bytes of attributes at
					// int index 2.
					m_privileges.Add(new Privilege(luid, (uint)((int *)p)[2]));
					p = (_LUID_AND_ATTRIBUTES *)((byte *)p + 12);
				}
			}
		}
		public virtual IEnumerator GetEnumerator()
		{
			return new stlsoft.dotnetstl_project.ArrayListEnumerator(m_privileges);
		}
	}

	public class SID : IDisposable 
	{
		private unsafe void *m_psid;
		private SidType m_type;
		private string m_userName;
		private string m_domainName;
		private string m_stringForm;

		/// <summary>
		/// Keeps its own copy of psid and resolves its account. A SID that does not resolve keeps
		/// null names and SidType.Unknown.
		/// </summary>
		public unsafe SID(void *psid)
		{
			uint cchName = 0;
			uint cchDomain = 0;
			int use;
			m_psid = Module.Sec_SidDup(psid);
			m_type = SidType.Unknown;
			m_userName = null;
			m_domainName = null;
			m_stringForm = null;
			// The first call learns the sizes, which include the terminating nulls.
			if(0 == Module.LookupAccountSidW(null, m_psid, null, &cchName, null, &cchDomain, &use) && 122 /*ERROR_INSUFFICIENT_BUFFER*/ == Module.GetLastError())
			{
				char *name = stackalloc char[(int)cchName];
				char *domain = stackalloc char[(int)cchDomain];
				if(0 != Module.LookupAccountSidW(null, m_psid, name, &cchName, domain, &cchDomain, &use))
				{
					m_userName = new string(name);
					m_domainName = new string(domain);
					m_type = (SidType)use;
				}
			}
		}

		public unsafe void Close()
		{
			if(null != m_psid)
			{
				Module.Sec_Free(m_psid);
				m_psid = null;
			}
		}
		public virtual void Dispose()
		{
			Close();
		}
		public unsafe int Size
		{
			get
			{
				// The sub-authority count is the byte at 1. Each sub-authority takes 4 bytes after
				// the 8-byte header.
				return 8 + 4 * ((byte *)m_psid)[1];
			}
		}
		public SidType Type
		{
			get
			{
				return m_type;
			}
		}

		public string UserName
		{
			get
			{
				return m_userName;
			}
		}

		public string DomainName
		{
			get
			{
				return m_domainName;
			}
		}
	}

  /// <summary>
  /// Encapsulates source of token.
  /// </summary>
	public class TokenSource
	{
		private string m_sourceName;
		private LUID m_sourceIdentifier;

    /// <summary>
    /// Creates the instance of TokenSource and initializes it using TokenSource 
    /// structure that was obtained by GetTokenInformation Win32 API.
    /// </summary>
    /// <param name="ts">
    /// TokenSource structure that was obtained by GetTokenInformation Win32 API.
    /// </param>
		public unsafe TokenSource(_TOKEN_SOURCE *ts)
		{
			m_sourceName = null;
			m_sourceIdentifier = default(LUID);

			// The source name is a fixed 8-byte ANSI field, so the string is always 8 chars long
			// and can include trailing null characters.
			m_sourceName = new string((sbyte*)ts, 0, 8);
			// The LUID follows the 8-byte name, with LowPart at int index 2 and HighPart at index
			// 3.
			m_sourceIdentifier.HighPart = ((int *)ts)[3];
			m_sourceIdentifier.LowPart = (uint)((int *)ts)[2];
		}
		/// <summary>
		/// Returns the source name of the access token 
		/// </summary>
		public string SourceName
		{
			get
			{
				return m_sourceName;
			}
		}
		/// <summary>
		/// Returns the identifier assigned by the source of the access token.
		/// </summary>
		public LUID SourceIdentifier
		{
			get
			{
				return m_sourceIdentifier;
			}
		}
	}

	public abstract class ACE : IDisposable 
	{
		private uint m_flags;
		private uint m_mask;
		private SID m_sid;

		protected unsafe abstract char *TypeString();

		/// <summary>
		/// ace points at an ACE header: the type byte at 0, the flags byte at 1 and the size at 2.
		/// The access mask follows at byte 4 and the SID at byte 8.
		/// </summary>
		protected unsafe ACE(void *ace)
		{
			m_flags = 0;
			m_mask = 0;
			m_sid = null;
			m_flags = ((byte *)ace)[1];
			m_mask = (uint)((int *)ace)[1];
			m_sid = new SID((byte *)ace + 8);
		}

		public void Close()
		{
			Module.DisposeAndNull(ref m_sid);
		}
		
		public virtual void Dispose()
		{
			Close();
		}

		public uint InheritanceFlags
		{
			get
			{
				return m_flags;
			}
		}

		public uint AccessMask
		{
			get
			{
				return m_mask;
			}
		}

		public SID SID
		{
			get
			{
				return m_sid;
			}
		}

		/// <summary>
		/// The flag bits are: 0x01 object inherit, 0x02 container inherit, 0x04 no propagate, 0x08
		/// inherit only and 0x10 inherited.
		/// </summary>
		public bool ContainersInherit
		{
			get
			{
				return 0 != (1 & m_flags >> 1);
			}
    }

		public bool InheritOnly
		{
			get
			{
				return 0 != (1 & m_flags >> 3);
			}
    }

		public bool Inherited
		{
			get
			{
				return 0 != (1 & m_flags >> 4);
			}
    }

		public bool NoPropagateInherit
		{
			get
			{
				return 0 != (1 & m_flags >> 2);
			}
    }

		public bool ObjectInherit
		{
			get
			{
				return 0 != (1 & m_flags);
			}
    }
	}

	public class AccessAllowedACE : ACE
	{
		private static readonly IntPtr s_typeString = Marshal.StringToHGlobalUni("ACCESS_ALLOWED_ACE_TYPE");

		public unsafe AccessAllowedACE(void *ace)
			: base(ace)
		{
		}
		protected override unsafe char *TypeString()
		{
			return (char *)s_typeString;
		}
	}

	public class AccessDeniedACE : ACE
	{
		private static readonly IntPtr s_typeString = Marshal.StringToHGlobalUni("ACCESS_DENIED_ACE_TYPE");

		public unsafe AccessDeniedACE(void *ace)
			: base(ace)
		{
		}
		protected override unsafe char *TypeString()
		{
			return (char *)s_typeString;
		}
	}

	public class SystemAuditACE : ACE
	{
		private static readonly IntPtr s_typeString = Marshal.StringToHGlobalUni("SYSTEM_AUDIT_ACE_TYPE");

		public unsafe SystemAuditACE(void *ace)
			: base(ace)
		{
		}
		protected override unsafe char *TypeString()
		{
			return (char *)s_typeString;
		}
		public bool FailedAccess
		{
			get
			{
				// The audit flags share the ACE flags byte: 0x40 marks successful access and 0x80
				// marks failed access.
				return 0 != (1 & InheritanceFlags >> 7);
			}
    }
		public bool SuccessfulAccess
		{
			get
			{
				return 0 != (1 & InheritanceFlags >> 6);
			}
    }
	}

  /// <summary>
  /// This class implements common encapsulation of USER and GROUP information.
  /// It is used by AccessToken.Groups, AccessToken.RestrictedSIDs proeprties.      
  /// </summary>
	public class Group : IDisposable 
	{
		private SID m_sid;
		private uint m_attributes;

		public Group(SID sid, uint attributes)
		{
			m_sid = sid;
			m_attributes = attributes;
		}
		public void Close()
		{
			Module.DisposeAndNull(ref m_sid);
		}

		public virtual void Dispose()
		{
			Close();
		}

    /// <summary>
    /// Gets the SID associated with group
    /// </summary>
		public SID SID
		{
			get
			{
				return m_sid;
			}
    }

    /// <summary>
    /// Indicates whether the group is enabled.
    /// </summary>
		public bool Enabled
		{
			get
			{
				// The attribute bits are: 0x1 mandatory, 0x2 enabled by default, 0x4 enabled, 0x8
				// owner, 0x10 deny-only and 0x20000000 resource.
				return (1 & m_attributes >> 2) != 0;
			}
    }
    /// <summary>
    /// Indicates whether the group is enabled by default.
    /// </summary>
		public bool EnabledByDefault
		{
			get
			{
				return (1 & m_attributes >> 1) != 0;
			}
    }
    /// <summary>
    /// Indicates whether the identifies a logon session.
    /// </summary>
		public bool LogonId
		{
			get
			{
				// The test is true when either of the two top bits is set.
				return (m_attributes & 0xC0000000) != 0;
			}
    }
    /// <summary>
    /// Indicates whether the group cannot be disabled.
    /// </summary>
		public bool Mandatory
		{
			get
			{
				return (1 & m_attributes) != 0;
			}
    }
    /// <summary>
    /// Indicates whether the group can be assigned as owner of objects.
    /// </summary>
		public bool Owner
		{
			get
			{
				return (1 & m_attributes >> 3) != 0;
			}
    }
    /// <summary>
    /// Indicates whether the group identifies a domain-local group.
    /// </summary>
		public bool Resource
		{
			get
			{
				return (1 & m_attributes >> 29) != 0;
			}
    }
    /// <summary>
    /// Indicates whether the group was assigned to the user account only for the purpose of denying access.
    /// </summary>
		public bool UseForDenyOnly
		{
			get
			{
				return (1 & m_attributes >> 4) != 0;
			}
    }
	}


  /// <summary>
  /// This class implements basic encapsulation of privilege.
  /// </summary>
	public class Privilege		{
		private LUID m_LUID;
		private uint m_attributes;

    /// <summary>
    /// Creates an instance of privilege - used for PrivilegeList.
    /// </summary>
    /// <param name="luid">LUID of privilege</param>
    /// <param name="attributes">Attribures of privilege</param>
		public Privilege(LUID luid, uint attributes)
		{
			m_LUID = luid;
			m_attributes = attributes;
		}
    /// <summary>
    /// Returns the locally unique identifier (LUID) of privilege.
    /// </summary>
		public LUID LUID
		{
			get
			{
				return m_LUID;
			}
    }
    
    /// <summary>
    /// Indicates whether the privilege is enabled.
    /// </summary>
		public bool Enabled
		{
			get
			{
				// The privilege attribute bits are: 0x1 enabled by default, 0x2 enabled and
				// 0x80000000 used for access.
				return (1 & m_attributes >> 1) != 0;
			}
			
    }
    /// <summary>
    /// Indicates whether the privilege is enabled by default.
    /// </summary>
		public bool EnabledByDefault
		{
			get
			{
				return 0 != (1 & m_attributes);
			}
			
    }
    /// <summary>
    /// Indicates whether the privilege used to gain access to an object or service 
    /// </summary>
		public bool UsedForAccess
		{
			get
			{
				return (1 & m_attributes >> 31) != 0;
			}
			
    }
  }

	public sealed class RightsTranslator
	{
		/// <summary>
		/// The names of the object-specific bits 0 to 15, indexed by ObjectClass and then by bit.
		/// </summary>
		private static readonly string[][] s_specificRights =
		{
			new string[] { "TOKEN_ASSIGN_PRIMARY", "TOKEN_DUPLICATE", "TOKEN_IMPERSONATE", "TOKEN_QUERY", "TOKEN_QUERY_SOURCE", "TOKEN_ADJUST_PRIVILEGES", "TOKEN_ADJUST_GROUPS", "TOKEN_ADJUST_DEFAULT", "TOKEN_ADJUST_SESSIONID" },
			new string[] { "FILE_READ_DATA", "FILE_WRITE_DATA", "FILE_APPEND_DATA", "FILE_READ_EA", "FILE_WRITE_EA", "FILE_EXECUTE", "FILE_DELETE_CHILD", "FILE_READ_ATTRIBUTES", "FILE_WRITE_ATTRIBUTES" },
			new string[] { "PROCESS_TERMINATE", "PROCESS_CREATE_THREAD", "PROCESS_SET_SESSIONID", "PROCESS_VM_OPERATION", "PROCESS_VM_READ", "PROCESS_VM_WRITE", "PROCESS_DUP_HANDLE", "PROCESS_CREATE_PROCESS", "PROCESS_SET_QUOTA", "PROCESS_SET_INFORMATION", "PROCESS_QUERY_INFORMATION", "PROCESS_SUSPEND_RESUME" },
			new string[] { "KEY_QUERY_VALUE", "KEY_SET_VALUE", "KEY_CREATE_SUB_KEY", "KEY_ENUMERATE_SUB_KEYS", "KEY_NOTIFY", "KEY_CREATE_LINK" },
			new string[] { "SERVICE_QUERY_CONFIG", "SERVICE_CHANGE_CONFIG", "SERVICE_QUERY_STATUS", "SERVICE_ENUMERATE_DEPENDENTS", "SERVICE_START", "SERVICE_STOP", "SERVICE_PAUSE_CONTINUE", "SERVICE_INTERROGATE", "SERVICE_USER_DEFINED_CONTROL" },
			new string[] { "THREAD_TERMINATE", "THREAD_SUSPEND_RESUME", null, "THREAD_GET_CONTEXT", "THREAD_SET_CONTEXT", "THREAD_SET_INFORMATION", "THREAD_QUERY_INFORMATION", "THREAD_SET_THREAD_TOKEN", "THREAD_IMPERSONATE", "THREAD_DIRECT_IMPERSONATION" }
		};
		/// <summary>
		/// The names of the standard and generic bits 16 to 31, the same for every class.
		/// </summary>
		private static readonly string[] s_standardRights =
		{
			"DELETE", "READ_CONTROL", "WRITE_DAC", "WRITE_OWNER", "SYNCHRONIZE", null, null, null,
			"ACCESS_SYSTEM_SECURITY", "MAXIMUM_ALLOWED", null, null, "GENERIC_ALL", "GENERIC_EXECUTE", "GENERIC_WRITE", "GENERIC_READ"
		};

		private RightsTranslator()
		{
		}

    /// <summary>
    /// Translates numeric representation of permissions into human readable format.
    /// </summary>
    /// <param name="rights">32-bit value representing the access mask of object.</param>
    /// <param name="objectClass">Object class. Used to interpret numeric value properly.</param>
    /// <returns>String representing the access rights distinguish by object class.</returns>
		public static string Translate(uint rights, ObjectClass objectClass)
		{
			string[] specificRights = s_specificRights[(int)objectClass];
			ArrayList names = new ArrayList();
			// The set bits are named lowest first. A bit with no name for the class is written as
			// its hex value, so 0x200 for Files gives "0x00000200".
			for(int bit = 0; bit < 32; ++bit)
			{
				if(0 != (1 & rights >> bit))
				{
					string name = bit < 16 ? (bit < specificRights.Length ? specificRights[bit] : null) : s_standardRights[bit - 16];
					names.Add(null == name ? string.Format("0x{0:X8}", 1u << bit) : name);
				}
			}
			return string.Join(" | ", (string[])names.ToArray(typeof(string)));
		}

    /// <summary>
    /// This enumeration contains all possible classes to which specified object
    /// might belong.
    /// </summary>
		public enum ObjectClass
    {
			AccessTokens,
			Files,
			Processes,
			RegistryKeys,
			Services,
			Threads 
    }
	}

	public class User
	{
	}

	public enum SidType
	{
		/// <summary>
		/// The values start at 1 so that they line up with the native SID_NAME_USE numbering.
		/// </summary>
		User = 1, /* user */
		Group, /* global group */
		Domain, /* domain */
		Alias, /* local group */
		WellKnownGroup, /* well-known group */
		DeletedAccount, /* deleted account: needs Sid resolution (dangling) */
		Invalid, /* invalid account */
		Unknown, /* unknown */
		Computer

	}


	public enum TokenImpersonationLevel
	{
		/// <summary>
		/// The negative values lie outside the native range, which starts at Anonymous = 0.
		/// </summary>
		Unknown = -1,
		NotImpersonation = -2,
		Anonymous = 0,
		Identification,
		Impersonation,
		Delegation
	}

	public enum TokenType 
	{
		Unknown = -1,
		Primary = 1, // The token is a primary token
		Impersonation, // The token is an impersonation token.
	}
}
