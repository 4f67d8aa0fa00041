/*
 * Stands in for the Windows CryptoAPI and PC/SC calls of the programs (advapi32.dll, crypt32.dll,
 * winscard.dll, and kernel32's GetLastError and FormatMessageA) for two jobs: the encrypted
 * transport messages (CmsFileFormat's CryptFactory) and the CSP key carrier (SelnoRa: TalvivioProvider
 * and WinSCard). The keys are the cards of the card store (../CardStore: the folders that
 * Pkcs11Token.exe makes in the folder that CYLEZO_PKCS11_CARDS names):
 *   - a present card is a smart-card reader named as its folder, holding one key container of the
 *     same name: a container is "NAME" or "\\.\NAME\NAME", and "\\.\NAME\" is the reader alone;
 *   - the container's one key (AT_KEYEXCHANGE and AT_SIGNATURE alike) is the card's DSTU 4145 key,
 *     and its certificate (KP_CERTIFICATE) the card's certificate;
 *   - the PIN (PP_KEYEXCHANGE_PIN) is checked against the card's; once right, it
 *     holds for the card in this process until a wrong one is given or the card is seen out;
 *   - the system store "MY" holds the certificates of the present cards, and CryptDecryptMessage
 *     uses the key of the recipient's card when its PIN is the one the calling thread gave last
 *     (CryptFactory opens the container and gives its PIN just before);
 *   - a reader's state changes when its card folder is put in or taken out.
 * The provider: NULL or one of the three CSP names that the server's cryptoProviders may give, of
 * type PROV_RSA_FULL; its hash is CALG_GOST34311 (GOST 34.311-95 as the cards have it), and
 * CryptSignHash gives the DSTU 4145 signature as the OCTET STRING 04 40 r s (r, s little-endian)
 * in CryptoAPI's reversed byte order. CryptEncryptMessage writes a CMS EnvelopedData (DER) with one
 * KeyAgreeRecipientInfo for each recipient: an ephemeral key on the card curve, Z = h*k*Q, the
 * key-encryption key GOST 34.311(x(Z)), the content key and the first 8 bytes of its GOST 34.311
 * wrapped in GOST 28147-89 CFB (zero IV) under it, the content in GOST 28147-89 CFB under the
 * content key with a random IV, labelled with the OID that the caller gives. The OIDs name the
 * DSTU algorithm families; the key derivation and wrap are this library's own, read only by it.
 * Errors: FALSE (or NULL) with the code in errno, which Mono's SetLastError takes for
 * Marshal.GetLastWin32Error, and in GetLastError; FormatMessageA has their texts. Built for Linux
 * (gcc, OpenSSL's libcrypto) as one library that the Windows names link to (CryptoApi.csproj).
 */
#include <errno.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/crypto.h>
#include <openssl/err.h>
#include <openssl/objects.h>
#include <openssl/rand.h>
#include <openssl/x509.h>
#include "../CardStore/card.h"

typedef uint32_t DWORD;
typedef int BOOL;
typedef int32_t LONG;

#define PROV_RSA_FULL 1
#define CALG_GOST34311 0x8021
#define CRYPT_VERIFYCONTEXT 0xF0000000
#define CRYPT_MACHINE_KEYSET 0x20
#define CRYPT_SILENT 0x40
#define CRYPT_FIRST 1
#define PP_CONTAINER 6
#define PP_KEYEXCHANGE_PIN 32
#define PP_SMARTCARD_READER 43
#define HP_HASHVAL 2
#define KP_CERTIFICATE 26
#define AT_KEYEXCHANGE 1
#define AT_SIGNATURE 2
#define CERT_STORE_PROV_SYSTEM 10
#define SCARD_STATE_CHANGED 0x2
#define SCARD_STATE_UNKNOWN 0x4
#define SCARD_STATE_PRESENT 0x20
#define INFINITE 0xFFFFFFFF
#define FORMAT_MESSAGE_ALLOCATE_BUFFER 0x100
#define FORMAT_MESSAGE_FROM_SYSTEM 0x1000
#define SIGNATURE_SIZE 66
#define MAX_OBJECTS 1024
#define MAX_UNLOCKED 64

static const char *const providers[] = {
	"Vega DSTU Cryptographic Provider",
	"BKP DSTU 4145-2002(PB) and RSA Cryptographic Provider",
	"Talvivio Cryptographic Provider" };

static const char OID_DATA[] = "1.2.840.113549.1.7.1", OID_ENVELOPED_DATA[] = "1.2.840.113549.1.7.3",
	OID_DH_GOST34311_KDF[] = "1.2.804.2.1.1.1.1.3.4", OID_GOST28147_WRAP[] = "1.2.804.2.1.1.1.1.1.1.5";

/* ---- Errors ---- */

enum {
	ERROR_FILE_NOT_FOUND = 2,
	ERROR_INVALID_PARAMETER = 87,
	ERROR_INSUFFICIENT_BUFFER = 122,
	ERROR_MORE_DATA = 234,
	ERROR_NO_MORE_ITEMS = 259,
	ERROR_MR_MID_NOT_FOUND = 317,
	NTE_BAD_UID = 0x80090001,
	NTE_BAD_KEY = 0x80090003,
	NTE_BAD_DATA = 0x80090005,
	NTE_BAD_ALGID = 0x80090008,
	NTE_BAD_FLAGS = 0x80090009,
	NTE_BAD_TYPE = 0x8009000A,
	NTE_BAD_HASH_STATE = 0x8009000B,
	NTE_NO_KEY = 0x8009000D,
	NTE_NO_MEMORY = 0x8009000E,
	NTE_BAD_PUBLIC_KEY = 0x80090015,
	NTE_BAD_KEYSET = 0x80090016,
	NTE_PROV_TYPE_NOT_DEF = 0x80090017,
	NTE_KEYSET_NOT_DEF = 0x80090019,
	NTE_PROV_TYPE_NO_MATCH = 0x8009001B,
	NTE_FAIL = 0x80090020,
	CRYPT_E_UNKNOWN_ALGO = 0x80091002,
	CRYPT_E_NO_DECRYPT_CERT = 0x8009200C,
	CRYPT_E_ASN1_BADTAG = 0x8009310B,
	E_INVALIDARG = 0x80070057,
	SCARD_E_INVALID_HANDLE = 0x80100003,
	SCARD_E_NO_MEMORY = 0x80100006,
	SCARD_E_INSUFFICIENT_BUFFER = 0x80100008,
	SCARD_E_TIMEOUT = 0x8010000A,
	SCARD_E_INVALID_VALUE = 0x80100011,
	SCARD_E_SYSTEM_CANCELLED = 0x80100012,
	SCARD_E_UNKNOWN_READER = 0x80100009,
	SCARD_E_NO_READERS_AVAILABLE = 0x8010002E,
	SCARD_W_REMOVED_CARD = 0x80100069,
	SCARD_W_WRONG_CHV = 0x8010006B,
	SCARD_W_CARD_NOT_AUTHENTICATED = 0x8010006F
};

/* The system's texts of the codes above, for FormatMessageA. */
static const struct {
	DWORD code;
	const char *text;
} messages[] = {
	{ ERROR_FILE_NOT_FOUND, "The system cannot find the file specified." },
	{ ERROR_INVALID_PARAMETER, "The parameter is incorrect." },
	{ ERROR_INSUFFICIENT_BUFFER, "The data area passed to a system call is too small." },
	{ ERROR_MORE_DATA, "More data is available." },
	{ ERROR_NO_MORE_ITEMS, "No more data is available." },
	{ NTE_BAD_UID, "Bad UID." },
	{ NTE_BAD_KEY, "Bad Key." },
	{ NTE_BAD_DATA, "Bad Data." },
	{ NTE_BAD_ALGID, "Invalid algorithm specified." },
	{ NTE_BAD_FLAGS, "Invalid flags specified." },
	{ NTE_BAD_TYPE, "Invalid type specified." },
	{ NTE_BAD_HASH_STATE, "Hash not valid for use in specified state." },
	{ NTE_NO_KEY, "Key does not exist." },
	{ NTE_NO_MEMORY, "Insufficient memory available for the operation." },
	{ NTE_BAD_PUBLIC_KEY, "Provider's public key is invalid." },
	{ NTE_BAD_KEYSET, "Keyset does not exist" },
	{ NTE_PROV_TYPE_NOT_DEF, "Provider type not defined." },
	{ NTE_KEYSET_NOT_DEF, "The keyset is not defined." },
	{ NTE_PROV_TYPE_NO_MATCH, "Provider type does not match registered value." },
	{ NTE_FAIL, "An internal error occurred." },
	{ CRYPT_E_UNKNOWN_ALGO, "Unknown cryptographic algorithm." },
	{ CRYPT_E_NO_DECRYPT_CERT, "Cannot find the certificate and private key to use for decryption." },
	{ CRYPT_E_ASN1_BADTAG, "ASN1 bad tag value met." },
	{ E_INVALIDARG, "The parameter is incorrect." },
	{ SCARD_E_INVALID_HANDLE, "The supplied handle was invalid." },
	{ SCARD_E_NO_MEMORY, "Not enough memory available to complete this command." },
	{ SCARD_E_INSUFFICIENT_BUFFER, "The data buffer to receive returned data is too small for the returned data." },
	{ SCARD_E_TIMEOUT, "The user-specified timeout value has expired." },
	{ SCARD_E_INVALID_VALUE, "One or more of the supplied parameters values could not be properly interpreted." },
	{ SCARD_E_SYSTEM_CANCELLED, "The action was cancelled by the system, presumably to log off or shut down." },
	{ SCARD_E_UNKNOWN_READER, "The specified reader name is not recognized." },
	{ SCARD_E_NO_READERS_AVAILABLE, "Cannot find a smart card reader." },
	{ SCARD_W_REMOVED_CARD, "The smart card has been removed, so that further communication is not possible." },
	{ SCARD_W_WRONG_CHV, "The card cannot be accessed because the wrong PIN was presented." },
	{ SCARD_W_CARD_NOT_AUTHENTICATED, "No PIN was presented to the smart card." } };

static __thread DWORD last_error;

/* TRUE for 0; else FALSE with the code left for GetLastError and, last of all, in errno. */
static BOOL result(DWORD e)
{
	if (!e)
		return 1;
	last_error = e;
	errno = (int) e;
	return 0;
}

/* ---- Handles: contexts, hashes, keys, stores and PC/SC contexts, by IDs never reused ---- */

enum { PROV = 1, HASH, KEY, STORE, SCARD };

struct object {
	uintptr_t id; /* 0: free */
	int kind;
	char card[NAME_MAX + 1]; /* PROV, KEY: the card; "" for a context on all readers */
	int verify, next; /* PROV: without a container; the next container that PP_CONTAINER gives */
	uintptr_t prov; /* HASH: its context */
	struct gost digest; /* HASH: the data so far, or the value once final */
	unsigned char value[32];
	int final;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct object objects[MAX_OBJECTS];
static uintptr_t last_id = 0x1000;
static char unlocked[MAX_UNLOCKED][NAME_MAX + 1]; /* the cards whose PIN holds */
static __thread char pin_card[NAME_MAX + 1]; /* the card whose PIN this thread gave last, if right */

static struct object *object(uintptr_t id, int kind)
{
	for (int i = 0; id && i < MAX_OBJECTS; i++)
		if (objects[i].id == id && objects[i].kind == kind)
			return &objects[i];
	return NULL;
}

static struct object *new_object(int kind)
{
	for (int i = 0; i < MAX_OBJECTS; i++)
		if (!objects[i].id) {
			memset(&objects[i], 0, sizeof objects[i]);
			objects[i].id = ++last_id;
			objects[i].kind = kind;
			return &objects[i];
		}
	return NULL;
}

static DWORD free_object(struct object *o)
{
	OPENSSL_cleanse(o, sizeof *o);
	return 0;
}

static int unlocked_index(const char *card)
{
	for (int i = 0; *card && i < MAX_UNLOCKED; i++)
		if (!strcmp(unlocked[i], card))
			return i;
	return -1;
}

static void set_unlocked(const char *card, int on)
{
	int i = unlocked_index(card);
	if (!on && i >= 0)
		unlocked[i][0] = 0;
	else if (on && i < 0)
		for (i = 0; i < MAX_UNLOCKED; i++)
			if (!unlocked[i][0]) {
				strcpy(unlocked[i], card);
				break;
			}
}

/* Whether the card's PIN holds; a card seen out loses it. */
static int is_unlocked(const char *card)
{
	if (!card_present(card))
		set_unlocked(card, 0);
	return unlocked_index(card) >= 0;
}

/* Copies n bytes out as CryptoAPI does: only the length when out is NULL, ERROR_MORE_DATA when
   *len is short. */
static DWORD give(const void *data, DWORD n, void *out, DWORD *len)
{
	DWORD room;
	if (!len)
		return ERROR_INVALID_PARAMETER;
	room = *len;
	*len = n;
	if (!out)
		return 0;
	if (room < n)
		return ERROR_MORE_DATA;
	memcpy(out, data, n);
	return 0;
}

/* ---- The provider (advapi32) ---- */

/* Splits "NAME", "\\.\READER\NAME" or "\\.\READER\" into reader and container; 0 if too long. */
static int split_name(const char *name, char *reader, char *container)
{
	size_t n;

	reader[0] = container[0] = 0;
	if (!name)
		return 1;
	if (!strncmp(name, "\\\\.\\", 4)) {
		name += 4;
		n = strchr(name, '\\') ? (size_t) (strchr(name, '\\') - name) : strlen(name);
		if (n > NAME_MAX)
			return 0;
		memcpy(reader, name, n);
		reader[n] = 0;
		name += n + (name[n] == '\\');
	}
	if (strlen(name) > NAME_MAX)
		return 0;
	strcpy(container, name);
	return 1;
}

static DWORD acquire_context(uintptr_t *h, const char *container, const char *provider, DWORD type,
			     DWORD flags)
{
	char reader[NAME_MAX + 1], name[NAME_MAX + 1];
	struct object *o;
	size_t i;

	for (i = 0; provider && i < sizeof providers / sizeof *providers && strcmp(provider, providers[i]); i++)
		;
	if (!h)
		return ERROR_INVALID_PARAMETER;
	if (provider && i == sizeof providers / sizeof *providers)
		return NTE_KEYSET_NOT_DEF;
	if (type != PROV_RSA_FULL)
		return provider ? NTE_PROV_TYPE_NO_MATCH : NTE_PROV_TYPE_NOT_DEF;
	if (flags & ~(CRYPT_VERIFYCONTEXT | CRYPT_MACHINE_KEYSET | CRYPT_SILENT))
		return NTE_BAD_FLAGS;
	if (!split_name(container, reader, name))
		return NTE_BAD_KEYSET;
	if (*reader && !card_present(reader))
		return SCARD_E_UNKNOWN_READER;
	if (*name ? !card_present(name) || (*reader && strcmp(reader, name))
		  : (flags & CRYPT_VERIFYCONTEXT) != CRYPT_VERIFYCONTEXT)
		return NTE_BAD_KEYSET; /* no such container, or none named without CRYPT_VERIFYCONTEXT */
	if (!(o = new_object(PROV)))
		return NTE_NO_MEMORY;
	strcpy(o->card, *name ? name : reader);
	o->verify = (flags & CRYPT_VERIFYCONTEXT) == CRYPT_VERIFYCONTEXT;
	*h = o->id;
	return 0;
}

/* PP_CONTAINER names the containers in the context's reach one by one (CRYPT_FIRST starts again);
   PP_SMARTCARD_READER names the context's reader. */
static DWORD get_prov_param(struct object *o, DWORD param, char *data, DWORD *len, DWORD flags)
{
	char name[NAME_MAX + 1];
	DWORD e;

	if (param == PP_SMARTCARD_READER)
		return *o->card ? give(o->card, strlen(o->card) + 1, data, len) : NTE_BAD_KEYSET;
	if (param != PP_CONTAINER)
		return NTE_BAD_TYPE;
	if (flags & CRYPT_FIRST)
		o->next = 0;
	if (*o->card ? o->next > 0 || !card_present(o->card) : !card_nth(o->next, 1, name, NAME_MAX + 1))
		return ERROR_NO_MORE_ITEMS;
	if (*o->card)
		strcpy(name, o->card);
	if (!(e = give(name, strlen(name) + 1, data, len)) && data)
		o->next++;
	return e;
}

/* The PIN, NUL-terminated, checked against the card's. */
static DWORD set_prov_param(struct object *o, DWORD param, const char *data)
{
	if (param != PP_KEYEXCHANGE_PIN)
		return NTE_BAD_TYPE;
	if (o->verify || !*o->card)
		return NTE_BAD_KEYSET;
	if (!data)
		return ERROR_INVALID_PARAMETER;
	pin_card[0] = 0;
	switch (card_check_pin(o->card, (const unsigned char *) data, strlen(data))) {
	case 1:
		set_unlocked(o->card, 1);
		strcpy(pin_card, o->card);
		return 0;
	case 0:
		set_unlocked(o->card, 0);
		return SCARD_W_WRONG_CHV;
	default:
		set_unlocked(o->card, 0);
		return SCARD_W_REMOVED_CARD;
	}
}

static DWORD create_hash(struct object *o, DWORD alg, uintptr_t key, uintptr_t *h)
{
	struct object *hash;

	if (!h)
		return ERROR_INVALID_PARAMETER;
	if (alg != CALG_GOST34311)
		return NTE_BAD_ALGID;
	if (key)
		return NTE_BAD_KEY;
	if (!(hash = new_object(HASH)))
		return NTE_NO_MEMORY;
	hash->prov = o->id;
	*h = hash->id;
	return 0;
}

static DWORD hash_data(struct object *h, const unsigned char *data, DWORD n)
{
	if (h->final)
		return NTE_BAD_HASH_STATE;
	if (!data && n)
		return ERROR_INVALID_PARAMETER;
	gost_update(&h->digest, data, n);
	return 0;
}

/* HP_HASHVAL: the 32-byte value to sign. */
static DWORD set_hash_param(struct object *h, DWORD param, const unsigned char *data)
{
	if (param != HP_HASHVAL || !data)
		return NTE_BAD_TYPE;
	memcpy(h->value, data, 32);
	h->final = 1;
	return 0;
}

/* Signs the hash with the card's key: 04 40 r s (r, s little-endian), reversed. */
static DWORD sign_hash(struct object *h, DWORD spec, unsigned char *sig, DWORD *len)
{
	struct object *o = object(h->prov, PROV);
	unsigned char rs[64], *key;
	size_t key_len;
	int ok;

	if (!len)
		return ERROR_INVALID_PARAMETER;
	if (spec != AT_KEYEXCHANGE && spec != AT_SIGNATURE)
		return NTE_BAD_KEY;
	if (!o)
		return NTE_BAD_UID;
	if (o->verify || !*o->card)
		return NTE_NO_KEY;
	if (!sig || *len < SIGNATURE_SIZE) {
		*len = SIGNATURE_SIZE;
		return sig ? ERROR_MORE_DATA : 0;
	}
	if (!card_present(o->card))
		return SCARD_W_REMOVED_CARD;
	if (!is_unlocked(o->card))
		return SCARD_W_CARD_NOT_AUTHENTICATED;
	if (!(key = card_read(o->card, "key", &key_len)))
		return SCARD_W_REMOVED_CARD;
	if (!h->final)
		gost_final(&h->digest, h->value);
	h->final = 1;
	ok = dstu_sign(key, key_len, h->value, rs);
	OPENSSL_cleanse(key, key_len);
	free(key);
	if (!ok)
		return NTE_FAIL;
	sig[65] = 0x04;
	sig[64] = 0x40;
	for (int i = 0; i < 64; i++)
		sig[63 - i] = rs[i];
	*len = SIGNATURE_SIZE;
	return 0;
}

static DWORD get_user_key(struct object *o, DWORD spec, uintptr_t *h)
{
	struct object *key;

	if (!h)
		return ERROR_INVALID_PARAMETER;
	if (spec != AT_KEYEXCHANGE && spec != AT_SIGNATURE)
		return NTE_BAD_KEY;
	if (o->verify || !*o->card || !card_present(o->card))
		return NTE_NO_KEY;
	if (!(key = new_object(KEY)))
		return NTE_NO_MEMORY;
	strcpy(key->card, o->card);
	*h = key->id;
	return 0;
}

static DWORD get_key_param(struct object *key, DWORD param, unsigned char *data, DWORD *len)
{
	unsigned char *certificate;
	size_t n;
	DWORD e;

	if (param != KP_CERTIFICATE)
		return NTE_BAD_TYPE;
	if (!(certificate = card_read(key->card, "certificate.der", &n)))
		return SCARD_W_REMOVED_CARD;
	e = give(certificate, n, data, len);
	free(certificate);
	return e;
}

/* The entry points run locked; a handle of another kind or an unknown one is NTE_BAD_UID. */
#define LOCKED(kind, id, call)                                                         \
	do {                                                                           \
		struct object *o;                                                      \
		DWORD e_;                                                              \
		pthread_mutex_lock(&lock);                                             \
		o = object(id, kind);                                                  \
		e_ = o ? (call) : NTE_BAD_UID;                                         \
		pthread_mutex_unlock(&lock);                                           \
		return result(e_);                                                     \
	} while (0)

BOOL CryptAcquireContextA(uintptr_t *h, const char *container, const char *provider, DWORD type, DWORD flags)
{
	DWORD e;
	pthread_mutex_lock(&lock);
	e = acquire_context(h, container, provider, type, flags);
	pthread_mutex_unlock(&lock);
	return result(e);
}

BOOL CryptReleaseContext(uintptr_t h, DWORD flags)
{ LOCKED(PROV, h, free_object(o)); }
BOOL CryptGetProvParam(uintptr_t h, DWORD param, char *data, DWORD *len, DWORD flags)
{ LOCKED(PROV, h, get_prov_param(o, param, data, len, flags)); }
BOOL CryptSetProvParam(uintptr_t h, DWORD param, const char *data, DWORD flags)
{ LOCKED(PROV, h, set_prov_param(o, param, data)); }
BOOL CryptGenRandom(uintptr_t h, DWORD n, unsigned char *out)
{ LOCKED(PROV, h, !n || (out && n <= INT_MAX && RAND_bytes(out, (int) n) == 1) ? 0 : NTE_FAIL); }
BOOL CryptCreateHash(uintptr_t h, DWORD alg, uintptr_t key, DWORD flags, uintptr_t *hash)
{ LOCKED(PROV, h, create_hash(o, alg, key, hash)); }
BOOL CryptHashData(uintptr_t h, const unsigned char *data, DWORD n, DWORD flags)
{ LOCKED(HASH, h, hash_data(o, data, n)); }
BOOL CryptSetHashParam(uintptr_t h, DWORD param, const unsigned char *data, DWORD flags)
{ LOCKED(HASH, h, set_hash_param(o, param, data)); }
BOOL CryptSignHashA(uintptr_t h, DWORD spec, const char *description, DWORD flags, unsigned char *sig,
		    DWORD *len)
{ LOCKED(HASH, h, sign_hash(o, spec, sig, len)); }
BOOL CryptDestroyHash(uintptr_t h)
{ LOCKED(HASH, h, free_object(o)); }
BOOL CryptGetUserKey(uintptr_t h, DWORD spec, uintptr_t *key)
{ LOCKED(PROV, h, get_user_key(o, spec, key)); }
BOOL CryptGetKeyParam(uintptr_t h, DWORD param, unsigned char *data, DWORD *len, DWORD flags)
{ LOCKED(KEY, h, get_key_param(o, param, data, len)); }
BOOL CryptDestroyKey(uintptr_t h)
{ LOCKED(KEY, h, free_object(o)); }

/* ---- Certificates and messages (crypt32) ---- */

/* CERT_CONTEXT, with the certificate alone. */
struct cert_context {
	DWORD dwCertEncodingType;
	unsigned char *pbCertEncoded;
	DWORD cbCertEncoded;
	void *pCertInfo, *hCertStore;
};

/* CRYPT_ENCRYPT_MESSAGE_PARA and CRYPT_DECRYPT_MESSAGE_PARA. */
struct encrypt_para {
	DWORD cbSize, dwMsgEncodingType;
	uintptr_t hCryptProv;
	struct {
		char *pszObjId;
		DWORD cbData; /* the parameters: not read */
		unsigned char *pbData;
	} ContentEncryptionAlgorithm;
	void *pvEncryptionAuxInfo;
	DWORD dwFlags, dwInnerContentType;
};

struct decrypt_para {
	DWORD cbSize, dwMsgAndCertEncodingType, cCertStore;
	uintptr_t *rghCertStore;
	DWORD dwFlags;
};

/* DER in one buffer: an element's content is put, then its tag and length are put before it (wrap). */
struct buf {
	unsigned char *p;
	size_t n, size;
	int failed;
};

static unsigned char *room(struct buf *b, size_t n)
{
	unsigned char *p;
	if (!b->failed && b->n + n > b->size) {
		if ((p = realloc(b->p, 2 * (b->n + n)))) {
			b->p = p;
			b->size = 2 * (b->n + n);
		} else
			b->failed = 1;
	}
	return b->failed ? NULL : b->p + b->n;
}

static void put(struct buf *b, const void *data, size_t n)
{
	unsigned char *p = room(b, n);
	if (p) {
		memcpy(p, data, n);
		b->n += n;
	}
}

/* Makes the bytes put since start the content of an element with the tag. */
static void wrap(struct buf *b, size_t start, unsigned char tag)
{
	size_t len = b->n - start, h = 2;
	for (size_t l = len; len >= 0x80 && l; l >>= 8)
		h++;
	if (!room(b, h))
		return;
	memmove(b->p + start + h, b->p + start, len);
	b->p[start] = tag;
	b->p[start + 1] = h == 2 ? len : 0x80 | (h - 2);
	for (size_t i = 0; h > 2 && i < h - 2; i++)
		b->p[start + h - 1 - i] = len >> 8 * i;
	b->n += h;
}

static void put_element(struct buf *b, unsigned char tag, const void *data, size_t n)
{
	size_t start = b->n;
	put(b, data, n);
	wrap(b, start, tag);
}

/* 0 for an OID that is not one. */
static int put_oid(struct buf *b, const char *text)
{
	ASN1_OBJECT *oid = OBJ_txt2obj(text, 1);
	unsigned char *der = NULL;
	int n = oid ? i2d_ASN1_OBJECT(oid, &der) : -1;

	if (n > 0)
		put(b, der, n);
	OPENSSL_free(der);
	ASN1_OBJECT_free(oid);
	return n > 0;
}

/* Puts the DER that an i2d function wrote (n bytes at *der) and frees it. */
static void put_der(struct buf *b, int n, unsigned char **der)
{
	if (n > 0)
		put(b, *der, n);
	else
		b->failed = 1;
	OPENSSL_free(*der);
	*der = NULL;
}

/* IssuerAndSerialNumber of a certificate. */
static void put_issuer_serial(struct buf *b, X509 *x)
{
	size_t start = b->n;
	unsigned char *der = NULL;
	put_der(b, i2d_X509_NAME(X509_get_issuer_name(x), &der), &der);
	put_der(b, i2d_ASN1_INTEGER((ASN1_INTEGER *) X509_get0_serialNumber(x), &der), &der);
	wrap(b, start, 0x30);
}

/* DER read from the front: the next element when its tag is tag (any when 0), its content in out. */
struct der {
	const unsigned char *p;
	size_t n;
};

static int take(struct der *in, unsigned char tag, struct der *out)
{
	size_t len, h = 2;

	if (in->n < 2 || (tag && in->p[0] != tag))
		return 0;
	len = in->p[1];
	if (len & 0x80) {
		size_t k = len & 0x7F;
		if (k < 1 || k > 4 || in->n < 2 + k)
			return 0;
		for (len = 0; h < 2 + k; h++)
			len = len << 8 | in->p[h];
	}
	if (len > in->n - h)
		return 0;
	if (out)
		*out = (struct der) { in->p + h, len };
	in->p += h + len;
	in->n -= h + len;
	return 1;
}

/* Whether the next element is the OID given (taken when it is). */
static int take_oid(struct der *in, const char *text)
{
	struct buf b = { 0 };
	struct der oid = *in;
	int ok = put_oid(&b, text) && !b.failed && take(&oid, 0x06, NULL) && (size_t) (oid.p - in->p) == b.n
		 && !memcmp(in->p, b.p, b.n);
	if (ok)
		*in = oid;
	free(b.p);
	return ok;
}

/* GOST 28147-89 in CFB mode (gamma with feedback) over n bytes in place. */
static void cfb(const unsigned char key[32], const unsigned char iv[8], unsigned char *p, size_t n,
		int decrypt)
{
	unsigned char s[8], gamma[8], c;

	memcpy(s, iv, 8);
	for (size_t i = 0; i < n; i++) {
		if (i % 8 == 0)
			gost_encrypt(key, s, gamma);
		c = decrypt ? p[i] : p[i] ^ gamma[i % 8];
		p[i] ^= gamma[i % 8];
		s[i % 8] = c;
	}
}

/* The key-encryption key: GOST 34.311 of the x-coordinate (33 bytes, big-endian) of h*s*P. */
static int agree(const EC_GROUP *group, const BIGNUM *s, const EC_POINT *p, unsigned char kek[32],
		 BN_CTX *ctx)
{
	EC_POINT *z = EC_POINT_new(group);
	unsigned char x_bytes[33];
	struct gost g = { 0 };
	BIGNUM *hs, *x;
	int ok;

	BN_CTX_start(ctx);
	hs = BN_CTX_get(ctx), x = BN_CTX_get(ctx);
	ok = z && x && BN_mul(hs, s, EC_GROUP_get0_cofactor(group), ctx) && EC_POINT_mul(group, z, NULL, p, hs, ctx)
	     && !EC_POINT_is_at_infinity(group, z) && EC_POINT_get_affine_coordinates(group, z, x, NULL, ctx)
	     && BN_bn2binpad(x, x_bytes, 33) == 33;
	if (ok) {
		gost_update(&g, x_bytes, 33);
		gost_final(&g, kek);
	}
	OPENSSL_cleanse(x_bytes, sizeof x_bytes);
	BN_clear(hs);
	EC_POINT_clear_free(z);
	BN_CTX_end(ctx);
	return ok;
}

/* The content key and the first 8 bytes of its GOST 34.311, in CFB under the key-encryption key. */
static void wrap_key(const unsigned char kek[32], const unsigned char cek[32], unsigned char out[40])
{
	static const unsigned char zero[8];
	struct gost g = { 0 };
	unsigned char digest[32];

	gost_update(&g, cek, 32);
	gost_final(&g, digest);
	memcpy(out, cek, 32);
	memcpy(out + 32, digest, 8);
	cfb(kek, zero, out, 40, 0);
}

static int unwrap_key(const unsigned char kek[32], const unsigned char in[40], unsigned char cek[32])
{
	static const unsigned char zero[8];
	struct gost g = { 0 };
	unsigned char block[40], digest[32];
	int ok;

	memcpy(block, in, 40);
	cfb(kek, zero, block, 40, 1);
	gost_update(&g, block, 32);
	gost_final(&g, digest);
	ok = !CRYPTO_memcmp(digest, block + 32, 8);
	if (ok)
		memcpy(cek, block, 32);
	OPENSSL_cleanse(block, sizeof block);
	return ok;
}

/* A KeyAgreeRecipientInfo for the certificate's DSTU 4145 key Q: originator key -k*G (a DSTU key
   of the same curve), key agreement with h*k*Q, the content key wrapped. */
static DWORD put_recipient(struct buf *b, const struct cert_context *cert, const unsigned char cek[32])
{
	const unsigned char *p, *key;
	unsigned char e_key[36] = { 0x00, 0x04, 0x21 }, kek[32], wrapped[40], *der = NULL;
	X509 *x = NULL;
	X509_ALGOR *alg;
	ASN1_OBJECT *key_oid;
	BN_CTX *ctx = BN_CTX_new();
	EC_GROUP *group = NULL;
	EC_POINT *q = NULL, *e = NULL;
	BIGNUM *k = BN_new();
	int key_len;
	size_t start = b->n, m, w;
	DWORD err = NTE_FAIL;

	if (!cert || !(p = cert->pbCertEncoded) || !(x = d2i_X509(NULL, &p, cert->cbCertEncoded))) {
		err = CRYPT_E_ASN1_BADTAG;
		goto done;
	}
	X509_PUBKEY_get0_param(&key_oid, &key, &key_len, &alg, X509_get_X509_PUBKEY(x));
	if (OBJ_obj2nid(key_oid) != NID_dstu4145le) {
		err = CRYPT_E_UNKNOWN_ALGO;
		goto done;
	}
	if (!ctx || !k || !(group = dstu_curve(ctx)) || !(q = EC_POINT_new(group)) || !(e = EC_POINT_new(group)))
		goto done;
	if (key_len != 35 || key[0] != 0x04 || key[1] != 33 || !dstu_point_decode(group, key + 2, q, ctx)) {
		err = NTE_BAD_PUBLIC_KEY;
		goto done;
	}
	do
		if (!BN_priv_rand_range(k, EC_GROUP_get0_order(group)))
			goto done;
	while (BN_is_zero(k));
	if (!EC_POINT_mul(group, e, k, NULL, NULL, ctx) || !EC_POINT_invert(group, e, ctx)
	    || !dstu_point_encode(group, e, e_key + 3, ctx) || !agree(group, k, q, kek, ctx))
		goto done;
	wrap_key(kek, cek, wrapped);
	put_element(b, 0x02, "\x03", 1); /* version 3 */
	m = b->n; /* originator [0] { originatorKey [1] { algorithm, publicKey } } */
	put_der(b, i2d_X509_ALGOR(alg, &der), &der);
	put_element(b, 0x03, e_key, sizeof e_key);
	wrap(b, m, 0xA1);
	wrap(b, m, 0xA0);
	m = b->n; /* keyEncryptionAlgorithm { scheme, { wrap, NULL } } */
	put_oid(b, OID_DH_GOST34311_KDF);
	w = b->n;
	put_oid(b, OID_GOST28147_WRAP);
	put(b, "\x05\x00", 2);
	wrap(b, w, 0x30);
	wrap(b, m, 0x30);
	m = b->n; /* recipientEncryptedKeys { { rid, encryptedKey } } */
	put_issuer_serial(b, x);
	put_element(b, 0x04, wrapped, sizeof wrapped);
	wrap(b, m, 0x30);
	wrap(b, m, 0x30);
	wrap(b, start, 0xA1); /* [1] KeyAgreeRecipientInfo */
	err = b->failed ? NTE_NO_MEMORY : 0;
done:
	OPENSSL_cleanse(kek, sizeof kek);
	BN_clear_free(k);
	EC_POINT_free(q);
	EC_POINT_free(e);
	EC_GROUP_free(group);
	BN_CTX_free(ctx);
	X509_free(x);
	ERR_clear_error();
	return err;
}

/* ContentInfo { envelopedData, [0] EnvelopedData { 2, { KeyAgreeRecipientInfo... },
   { data, { the caller's OID, IV }, [0] the content in CFB } } }. */
static DWORD encrypt_message(const struct encrypt_para *para, DWORD n, struct cert_context **certs,
			     const unsigned char *in, DWORD in_len, unsigned char *out, DWORD *out_len)
{
	struct buf b = { 0 };
	unsigned char cek[32], iv[8];
	size_t m1, m2, m3;
	DWORD e = 0;

	if (!para || para->cbSize < sizeof *para || !para->ContentEncryptionAlgorithm.pszObjId || !n || !certs
	    || (!in && in_len) || !out_len)
		return E_INVALIDARG;
	if (para->hCryptProv && !object(para->hCryptProv, PROV))
		return NTE_BAD_UID;
	if (RAND_bytes(cek, 32) != 1 || RAND_bytes(iv, 8) != 1)
		return NTE_FAIL;
	put_oid(&b, OID_ENVELOPED_DATA);
	m1 = b.n;
	put_element(&b, 0x02, "\x02", 1); /* version 2 */
	m2 = b.n;
	for (DWORD i = 0; !e && i < n; i++)
		e = put_recipient(&b, certs[i], cek);
	wrap(&b, m2, 0x31);
	m2 = b.n;
	put_oid(&b, OID_DATA);
	m3 = b.n;
	if (!e && !put_oid(&b, para->ContentEncryptionAlgorithm.pszObjId))
		e = CRYPT_E_UNKNOWN_ALGO;
	put_element(&b, 0x04, iv, 8);
	wrap(&b, m3, 0x30);
	put_element(&b, 0x80, in, in_len);
	if (!b.failed)
		cfb(cek, iv, b.p + b.n - in_len, in_len, 0);
	wrap(&b, m2, 0x30);
	wrap(&b, m1, 0x30);
	wrap(&b, m1, 0xA0);
	wrap(&b, 0, 0x30);
	if (!e)
		e = b.failed ? NTE_NO_MEMORY : give(b.p, b.n, out, out_len);
	OPENSSL_cleanse(cek, sizeof cek);
	free(b.p);
	return e;
}

/* The present card whose certificate the IssuerAndSerialNumber rid names, into card. */
static int find_card(const struct der *rid, char *card)
{
	unsigned char *der;
	const unsigned char *p;
	size_t n;
	int found = 0;
	X509 *x;

	for (int i = 0; !found && card_nth(i, 1, card, NAME_MAX + 1); i++) {
		if (!(der = card_read(card, "certificate.der", &n)))
			continue;
		p = der;
		if ((x = d2i_X509(NULL, &p, n))) {
			struct buf b = { 0 };
			put_issuer_serial(&b, x);
			found = !b.failed && b.n == rid->n && !memcmp(b.p, rid->p, b.n);
			free(b.p);
			X509_free(x);
		}
		free(der);
	}
	ERR_clear_error();
	return found;
}

/* The content key from a KeyAgreeRecipientInfo whose recipient is a card of the store "MY": the
   card whose PIN this thread gave last, so the container that the caller opened and unlocked. */
static DWORD open_recipient(struct der ri, unsigned char cek[32])
{
	struct der originator, key, bits, keys, rek, rid, wrapped, alg;
	unsigned char *d_bytes, kek[32];
	char card[NAME_MAX + 1];
	size_t d_len;
	BN_CTX *ctx;
	EC_GROUP *group = NULL;
	EC_POINT *e = NULL;
	BIGNUM *d = NULL;
	DWORD err = CRYPT_E_NO_DECRYPT_CERT;

	if (!take(&ri, 0x02, NULL) || !take(&ri, 0xA0, &originator) || !take(&originator, 0xA1, &key)
	    || !take(&key, 0x30, NULL) || !take(&key, 0x03, &bits) || bits.n != 36
	    || memcmp(bits.p, "\x00\x04\x21", 3))
		return CRYPT_E_ASN1_BADTAG;
	if (!take(&ri, 0x30, &alg) || !take(&ri, 0x30, &keys))
		return CRYPT_E_ASN1_BADTAG;
	if (!take_oid(&alg, OID_DH_GOST34311_KDF))
		return CRYPT_E_UNKNOWN_ALGO;
	while (err == CRYPT_E_NO_DECRYPT_CERT && take(&keys, 0x30, &rek)) {
		rid = rek;
		if (!take(&rek, 0x30, NULL))
			return CRYPT_E_ASN1_BADTAG;
		rid.n = rek.p - rid.p;
		if (!take(&rek, 0x04, &wrapped) || wrapped.n != 40)
			return CRYPT_E_ASN1_BADTAG;
		if (!find_card(&rid, card))
			continue;
		if (strcmp(card, pin_card) || !is_unlocked(card))
			return SCARD_W_CARD_NOT_AUTHENTICATED;
		if (!(d_bytes = card_read(card, "key", &d_len)))
			return SCARD_W_REMOVED_CARD;
		err = NTE_FAIL;
		if ((ctx = BN_CTX_new()) && (group = dstu_curve(ctx)) && (e = EC_POINT_new(group))
		    && (d = BN_bin2bn(d_bytes, d_len, NULL)))
			err = !dstu_point_decode(group, bits.p + 3, e, ctx) ? NTE_BAD_PUBLIC_KEY
			      : !agree(group, d, e, kek, ctx) ? NTE_FAIL
			      : !unwrap_key(kek, wrapped.p, cek) ? NTE_BAD_DATA : 0;
		OPENSSL_cleanse(d_bytes, d_len);
		free(d_bytes);
		OPENSSL_cleanse(kek, sizeof kek);
		BN_clear_free(d);
		EC_POINT_free(e);
		EC_GROUP_free(group);
		BN_CTX_free(ctx);
	}
	return err;
}

static DWORD decrypt_message(const struct decrypt_para *para, const unsigned char *in, DWORD in_len,
			     unsigned char *out, DWORD *out_len)
{
	struct der all = { in, in_len }, info, outer, env, infos, ri, content, alg, iv, data;
	unsigned char cek[32];
	int stores = 0;
	DWORD e = CRYPT_E_NO_DECRYPT_CERT;

	if (!para || para->cbSize < sizeof *para || !in || !out_len || (para->cCertStore && !para->rghCertStore))
		return E_INVALIDARG;
	for (DWORD i = 0; i < para->cCertStore; i++)
		stores += object(para->rghCertStore[i], STORE) != NULL;
	if (!take(&all, 0x30, &info) || !take_oid(&info, OID_ENVELOPED_DATA) || !take(&info, 0xA0, &outer)
	    || !take(&outer, 0x30, &env) || !take(&env, 0x02, NULL) || !take(&env, 0x31, &infos)
	    || !take(&env, 0x30, &content) || !take(&content, 0x06, NULL) || !take(&content, 0x30, &alg)
	    || !take(&alg, 0x06, NULL) || !take(&alg, 0x04, &iv) || iv.n != 8 || !take(&content, 0x80, &data))
		return CRYPT_E_ASN1_BADTAG;
	while (stores && e == CRYPT_E_NO_DECRYPT_CERT && infos.n)
		if (take(&infos, 0xA1, &ri))
			e = open_recipient(ri, cek);
		else
			return CRYPT_E_ASN1_BADTAG;
	if (!e && !(e = give(data.p, data.n, out, out_len)) && out)
		cfb(cek, iv.p, out, data.n, 1);
	OPENSSL_cleanse(cek, sizeof cek);
	return e;
}

void *CertCreateCertificateContext(DWORD encoding, const unsigned char *der, DWORD n)
{
	struct cert_context *c = NULL;
	const unsigned char *p = der;
	X509 *x = der ? d2i_X509(NULL, &p, n) : NULL;

	if (x && (c = calloc(1, sizeof *c)) && (c->pbCertEncoded = malloc(n))) {
		memcpy(c->pbCertEncoded, der, n);
		c->dwCertEncodingType = encoding;
		c->cbCertEncoded = n;
	} else if (c) {
		free(c);
		c = NULL;
	}
	X509_free(x);
	ERR_clear_error();
	if (!c)
		result(x ? NTE_NO_MEMORY : CRYPT_E_ASN1_BADTAG);
	return c;
}

BOOL CertFreeCertificateContext(struct cert_context *c)
{
	if (c)
		free(c->pbCertEncoded);
	free(c);
	return 1;
}

/* The system store "MY" (the name in UTF-16), whose certificates are those of the present cards. */
static DWORD open_store(uintptr_t provider, const uint16_t *name, uintptr_t *h)
{
	struct object *o;

	if (provider != CERT_STORE_PROV_SYSTEM || !name)
		return E_INVALIDARG;
	if ((name[0] | 0x20) != 'm' || (name[1] | 0x20) != 'y' || name[2])
		return ERROR_FILE_NOT_FOUND;
	if (!(o = new_object(STORE)))
		return NTE_NO_MEMORY;
	*h = o->id;
	return 0;
}

void *CertOpenStore(const char *provider, DWORD encoding, uintptr_t prov, DWORD flags, const void *para)
{
	uintptr_t h = 0;
	DWORD e;
	pthread_mutex_lock(&lock);
	e = open_store((uintptr_t) provider, para, &h);
	pthread_mutex_unlock(&lock);
	result(e);
	return (void *) h;
}

BOOL CertCloseStore(uintptr_t h, DWORD flags)
{ LOCKED(STORE, h, free_object(o)); }

BOOL CryptEncryptMessage(const struct encrypt_para *para, DWORD n, struct cert_context **certs,
			 const unsigned char *in, DWORD in_len, unsigned char *out, DWORD *out_len)
{
	DWORD e;
	pthread_mutex_lock(&lock);
	e = encrypt_message(para, n, certs, in, in_len, out, out_len);
	pthread_mutex_unlock(&lock);
	return result(e);
}

BOOL CryptDecryptMessage(const struct decrypt_para *para, const unsigned char *in, DWORD in_len,
			 unsigned char *out, DWORD *out_len, void **exchange_cert)
{
	DWORD e;
	pthread_mutex_lock(&lock);
	e = decrypt_message(para, in, in_len, out, out_len);
	pthread_mutex_unlock(&lock);
	return result(e);
}

/* ---- PC/SC (winscard): a reader for each present card ---- */

/* SCARD_READERSTATEA */
struct reader_state {
	const char *szReader;
	void *pvUserData;
	DWORD dwCurrentState, dwEventState, cbAtr;
	unsigned char rgbAtr[36];
};

static int scard_context(uintptr_t h)
{
	int ok;
	pthread_mutex_lock(&lock);
	ok = object(h, SCARD) != NULL;
	pthread_mutex_unlock(&lock);
	return ok;
}

LONG SCardEstablishContext(DWORD scope, const void *reserved1, const void *reserved2, uintptr_t *h)
{
	struct object *o;
	if (!h)
		return SCARD_E_INVALID_VALUE;
	pthread_mutex_lock(&lock);
	o = new_object(SCARD);
	*h = o ? o->id : 0;
	pthread_mutex_unlock(&lock);
	return o ? 0 : (LONG) SCARD_E_NO_MEMORY;
}

LONG SCardReleaseContext(uintptr_t h)
{
	DWORD e;
	pthread_mutex_lock(&lock);
	e = object(h, SCARD) ? free_object(object(h, SCARD)) : SCARD_E_INVALID_HANDLE;
	pthread_mutex_unlock(&lock);
	return e;
}

/* The present cards' names, each NUL-terminated, then a NUL. */
LONG SCardListReadersA(uintptr_t h, const char *groups, char *readers, DWORD *len)
{
	char name[NAME_MAX + 1];
	struct buf b = { 0 };
	DWORD e;

	if (!scard_context(h))
		return SCARD_E_INVALID_HANDLE;
	for (int i = 0; card_nth(i, 1, name, NAME_MAX + 1); i++)
		put(&b, name, strlen(name) + 1);
	put(&b, "", 1);
	e = b.failed ? NTE_NO_MEMORY : b.n == 1 ? SCARD_E_NO_READERS_AVAILABLE : !len ? SCARD_E_INVALID_VALUE
	    : give(b.p, b.n, readers, len) == ERROR_MORE_DATA ? SCARD_E_INSUFFICIENT_BUFFER : 0;
	free(b.p);
	return e;
}

/* Reports each reader as present (its card is in) or unknown, flagged changed where it differs from
   the state the caller knows; when none differs, waits for a card to come or go (card_wait, which
   gives up when the runtime shuts down). */
LONG SCardGetStatusChangeA(uintptr_t h, DWORD timeout, struct reader_state *states, DWORD n)
{
	DWORD waited = 0, step;

	if (!scard_context(h))
		return SCARD_E_INVALID_HANDLE;
	if (!n || !states)
		return SCARD_E_INVALID_VALUE;
	for (DWORD i = 0; i < n; i++)
		if (!states[i].szReader)
			return SCARD_E_INVALID_VALUE;
	for (;;) {
		int changed = 0, present = 0;
		for (DWORD i = 0; i < n; i++) {
			DWORD now = card_present(states[i].szReader) ? SCARD_STATE_PRESENT : SCARD_STATE_UNKNOWN;
			DWORD known = states[i].dwCurrentState & (SCARD_STATE_PRESENT | SCARD_STATE_UNKNOWN);
			if (now != SCARD_STATE_PRESENT) {
				pthread_mutex_lock(&lock);
				set_unlocked(states[i].szReader, 0);
				pthread_mutex_unlock(&lock);
			}
			states[i].dwEventState = now | (known != now ? SCARD_STATE_CHANGED : 0);
			states[i].cbAtr = 0;
			changed |= known != now;
			present = i ? present : now == SCARD_STATE_PRESENT;
		}
		if (changed)
			return 0;
		if (timeout != INFINITE && waited >= timeout)
			return SCARD_E_TIMEOUT;
		step = timeout != INFINITE && timeout - waited < 200 ? timeout - waited : 200;
		if (card_wait(states[0].szReader, present, step) < 0)
			return SCARD_E_SYSTEM_CANCELLED;
		waited += step;
	}
}

/* ---- kernel32 ---- */

DWORD GetLastError(void)
{
	return last_error;
}

/* The text of a code above (FORMAT_MESSAGE_FROM_SYSTEM, into the caller's buffer). */
DWORD FormatMessageA(DWORD flags, const void *source, DWORD code, DWORD language, char *buffer, DWORD size,
		     void *args)
{
	size_t i, n;

	if (!(flags & FORMAT_MESSAGE_FROM_SYSTEM) || (flags & FORMAT_MESSAGE_ALLOCATE_BUFFER) || !buffer)
		return result(ERROR_INVALID_PARAMETER);
	for (i = 0; i < sizeof messages / sizeof *messages && messages[i].code != code; i++)
		;
	if (i == sizeof messages / sizeof *messages)
		return result(ERROR_MR_MID_NOT_FOUND);
	if ((n = strlen(messages[i].text)) >= size)
		return result(ERROR_INSUFFICIENT_BUFFER);
	memcpy(buffer, messages[i].text, n + 1);
	return n;
}
