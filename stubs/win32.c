/* Stand-in for the Windows host on Linux, not part of the library: the kernel32, advapi32 and
 * sec functions that SyleRia calls, answered from the calling thread's real credentials. A user
 * is the SID S-1-22-1-uid and a group S-1-22-2-gid (the Unix user and group authority). It is
 * built once, as libkernel32.so, and libadvapi32.so and libsec.so link to that file, so that
 * all three names load one library and share one last error. */
#include <grp.h>
#include <pwd.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef struct
{
	uid_t uid;
	int cGroups;
	gid_t *groups; /* the effective gid, then every other supplementary group */
} token;

typedef struct
{
	unsigned char *out; /* null while only the size is counted */
	size_t cb;
} info;

static __thread uint32_t lastError;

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

/* Writes, or only counts, the answer for one information class; 0 for a class it doesn't hold. */
static int answer(token *t, int infoClass, info *b)
{
	uint32_t i, n;
	switch(infoClass)
	{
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
	if(0 == memcmp(sid, unixAuthority, 8))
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
