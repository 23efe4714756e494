/* Stand-in for the Windows host on Linux, not part of the library: the kernel32, advapi32 and
 * sec functions that SyleRia calls, answered from the calling thread's real credentials. A user
 * is the SID S-1-22-1-uid and a group S-1-22-2-gid (the Unix user and group authority). It is
 * built once, as libkernel32.so, and libadvapi32.so and libsec.so link to that file, so that
 * all three names load one library and share one last error. */
#include <grp.h>
#include <pwd.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct
{
	uid_t uid;
	int cGroups;
	gid_t *groups; /* the effective gid, then every other supplementary group */
	uint64_t capPrm;
	uint64_t capEff;
	uint32_t umask;
	uint32_t session;
	uint32_t id;
} token;

typedef struct
{
	unsigned char *out; /* null while only the size is counted */
	size_t cb;
} info;

static __thread uint32_t lastError;
static uint32_t tokenIds;
static const unsigned char everyone[12] = { 1, 1, 0, 0, 0, 0, 0, 1 }; /* S-1-1-0 */

void SetLastError(uint32_t error)
{
	lastError = error;
}

uint32_t GetLastError(void)
{
	return lastError;
}

static int fail(uint32_t error)
{
	lastError = error;
	return 0;
}

void *GetCurrentThread(void)
{
	return (void *)-2;
}

/* Reads the number after key in /proc/thread-self/status. */
static uint64_t status(const char *key, int base)
{
	char line[256];
	uint64_t value = 0;
	FILE *f = fopen("/proc/thread-self/status", "r");
	while(NULL != f && NULL != fgets(line, sizeof line, f))
	{
		if(0 == strncmp(line, key, strlen(key)))
		{
			value = strtoull(line + strlen(key), NULL, base);
		}
	}
	if(NULL != f)
	{
		fclose(f);
	}
	return value;
}

int OpenThreadToken(void *thread, uint32_t access, int openAsSelf, void **handle)
{
	token *t = calloc(1, sizeof *t);
	int i, n = getgroups(0, NULL);
	t->uid = geteuid();
	t->groups = malloc((n + 1) * sizeof(gid_t));
	t->groups[0] = getegid();
	n = getgroups(n, t->groups + 1);
	t->cGroups = 1;
	for(i = 1; i <= n; i++)
	{
		if(t->groups[i] != t->groups[0])
		{
			t->groups[t->cGroups++] = t->groups[i];
		}
	}
	t->capPrm = status("CapPrm:", 16);
	t->capEff = status("CapEff:", 16);
	t->umask = status("Umask:", 8);
	t->session = getsid(0);
	t->id = __sync_add_and_fetch(&tokenIds, 1);
	*handle = t;
	return 1;
}

int CloseHandle(token *t)
{
	free(t->groups);
	free(t);
	return 1;
}

/* Appends n bytes of src, or of zeros when src is null, and returns where they start. */
static size_t put(info *b, const void *src, size_t n)
{
	size_t at = b->cb;
	if(NULL != b->out)
	{
		if(NULL != src)
		{
			memcpy(b->out + at, src, n);
		}
		else
		{
			memset(b->out + at, 0, n);
		}
	}
	b->cb += n;
	return at;
}

/* Appends a pointer to the byte at offset at of the same buffer. */
static void putptr(info *b, size_t at)
{
	void *p = (void *)((uintptr_t)b->out + at);
	put(b, &p, sizeof p);
}

/* Appends a 16-byte Unix SID: S-1-22-kind-id. */
static void putsid(info *b, uint32_t kind, uint32_t id)
{
	unsigned char sid[16] = { 1, 2, 0, 0, 0, 0, 0, 22 };
	memcpy(sid + 8, &kind, 4);
	memcpy(sid + 12, &id, 4);
	put(b, sid, sizeof sid);
}

/* A SID_AND_ATTRIBUTES whose SID stands at offset sidAt. */
static void putsaa(info *b, size_t sidAt, uint32_t attributes)
{
	putptr(b, sidAt);
	put(b, &attributes, 4);
	put(b, NULL, sizeof(void *) - 4);
}

/* An ACCESS_ALLOWED_ACE with no flags, whose cbSid-byte SID follows. */
static void putace(info *b, uint32_t mask, uint16_t cbSid)
{
	uint16_t header[2] = { 0, 8 + cbSid }; /* AceType and AceFlags, then AceSize */
	put(b, header, 4);
	put(b, &mask, 4);
}

/* The access that rwx permission bits give. */
static uint32_t rights(uint32_t bits)
{
	return (bits & 4 ? 0x120089 : 0) | (bits & 2 ? 0x120116 : 0) | (bits & 1 ? 0x1200A0 : 0);
}

/* Writes, or only counts, the answer for one information class; 0 for a class it doesn't hold. */
static int answer(token *t, int infoClass, info *b)
{
	uint32_t i, n;
	char path[32], name[8] = { 0 };
	FILE *f;
	switch(infoClass)
	{
	case 1: /* TokenUser */
		putsaa(b, 2 * sizeof(void *), 0);
		putsid(b, 1, t->uid);
		return 1;
	case 4: /* TokenOwner */
	case 5: /* TokenPrimaryGroup */
		putptr(b, sizeof(void *));
		putsid(b, 4 == infoClass ? 1 : 2, 4 == infoClass ? t->uid : t->groups[0]);
		return 1;
	case 3: /* TokenPrivileges: one a permitted capability, enabled when it is effective */
		n = __builtin_popcountll(t->capPrm);
		put(b, &n, 4);
		for(i = 0; i < 64; i++)
		{
			if(1 & t->capPrm >> i)
			{
				uint32_t entry[3] = { i, 0, (1 & t->capEff >> i) ? 0x2 : 0 };
				put(b, entry, sizeof entry);
			}
		}
		return 1;
	case 6: /* TokenDefaultDacl: the access that the umask leaves to owner, group and others */
		{
			uint16_t header[4] = { 2, 8 + 3 * 8 + 16 + 16 + 12, 3, 0 }; /* AclRevision, AclSize, AceCount */
			putptr(b, sizeof(void *));
			put(b, header, sizeof header);
			putace(b, rights(~t->umask >> 6 & 7), 16);
			putsid(b, 1, t->uid);
			putace(b, rights(~t->umask >> 3 & 7), 16);
			putsid(b, 2, t->groups[0]);
			putace(b, rights(~t->umask & 7), 12);
			put(b, everyone, 12);
		}
		return 1;
	case 7: /* TokenSource: the session leader's name and the session */
		snprintf(path, sizeof path, "/proc/%u/comm", t->session);
		if(NULL != (f = fopen(path, "r")))
		{
			char *end;
			fread(name, 1, sizeof name, f);
			fclose(f);
			if(NULL != (end = memchr(name, '\n', sizeof name)))
			{
				*end = 0;
			}
		}
		put(b, name, sizeof name);
		put(b, &t->session, 4);
		put(b, NULL, 4);
		return 1;
	case 10: /* TokenStatistics */
		{
			uint32_t statistics[14] = {
				t->id, 0, /* TokenId */
				t->session, 0, /* AuthenticationId */
				0xFFFFFFFF, 0x7FFFFFFF, /* ExpirationTime */
				1, 0, /* TokenPrimary, ImpersonationLevel */
				0, 0, /* DynamicCharged, DynamicAvailable */
				t->cGroups, __builtin_popcountll(t->capPrm),
				t->id, 0 /* ModifiedId */
			};
			put(b, statistics, sizeof statistics);
		}
		return 1;
	case 2: /* TokenGroups */
	case 11: /* TokenRestrictedSids: Linux credentials hold none */
		n = 2 == infoClass ? t->cGroups : 0;
		put(b, &n, 4);
		put(b, NULL, sizeof(void *) - 4);
		for(i = 0; i < n; i++)
		{
			/* mandatory, enabled by default, enabled */
			putsaa(b, sizeof(void *) + n * 2 * sizeof(void *) + i * 16, 0x7);
		}
		for(i = 0; i < n; i++)
		{
			putsid(b, 2, t->groups[i]);
		}
		return 1;
	}
	return 0;
}

int GetTokenInformation(token *t, int infoClass, void *buffer, uint32_t length, uint32_t *needed)
{
	info b = { NULL, 0 };
	*needed = 0;
	if(NULL == t)
	{
		return fail(6); /* ERROR_INVALID_HANDLE */
	}
	if(!answer(t, infoClass, &b))
	{
		return fail(87); /* ERROR_INVALID_PARAMETER */
	}
	*needed = b.cb;
	if(length < b.cb)
	{
		return fail(122); /* ERROR_INSUFFICIENT_BUFFER */
	}
	b.out = buffer;
	b.cb = 0;
	answer(t, infoClass, &b);
	return 1;
}

static void widen(uint16_t *to, const char *from, size_t n)
{
	while(n--)
	{
		*to++ = (unsigned char)*from++;
	}
}

int LookupAccountSidW(const uint16_t *system, const unsigned char *sid, uint16_t *name, uint32_t *cchName, uint16_t *domain, uint32_t *cchDomain, int *use)
{
	static const unsigned char unixAuthority[8] = { 1, 2, 0, 0, 0, 0, 0, 22 };
	char strings[16384];
	const char *account = NULL, *realm = NULL;
	uint32_t kind, id;
	int type = 0;
	size_t cchAccount, cchRealm;
	memcpy(&kind, sid + 8, 4);
	if(0 == memcmp(sid, everyone, sizeof everyone))
	{
		account = "Everyone";
		realm = "";
		type = 5; /* SidTypeWellKnownGroup */
	}
	else if(0 == memcmp(sid, unixAuthority, 8))
	{
		memcpy(&id, sid + 12, 4);
		if(1 == kind)
		{
			struct passwd pw, *ppw = NULL;
			getpwuid_r(id, &pw, strings, sizeof strings, &ppw);
			account = NULL == ppw ? NULL : ppw->pw_name;
			realm = "Unix User";
			type = 1; /* SidTypeUser */
		}
		else if(2 == kind)
		{
			struct group gr, *pgr = NULL;
			getgrgid_r(id, &gr, strings, sizeof strings, &pgr);
			account = NULL == pgr ? NULL : pgr->gr_name;
			realm = "Unix Group";
			type = 2; /* SidTypeGroup */
		}
	}
	if(NULL == account)
	{
		return fail(1332); /* ERROR_NONE_MAPPED */
	}
	cchAccount = strlen(account) + 1;
	cchRealm = strlen(realm) + 1;
	if(*cchName < cchAccount || *cchDomain < cchRealm)
	{
		*cchName = cchAccount;
		*cchDomain = cchRealm;
		return fail(122); /* ERROR_INSUFFICIENT_BUFFER */
	}
	widen(name, account, cchAccount);
	widen(domain, realm, cchRealm);
	*cchName = cchAccount - 1;
	*cchDomain = cchRealm - 1;
	*use = type;
	return 1;
}

void *Sec_SidDup(const unsigned char *sid)
{
	size_t cb = 8 + 4 * sid[1];
	return memcpy(malloc(cb), sid, cb);
}

void Sec_Free(void *p)
{
	free(p);
}
