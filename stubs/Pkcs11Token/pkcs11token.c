/*
 * Stands in for the key carrier's PKCS#11 library (AvSW1CryptokiD.dll): a soft token whose cards
 * are folders of files. The folder named by the environment variable CYLEZO_PKCS11_CARDS holds one
 * subfolder per card, and each card sits in a slot of its own. A card is present while its folder
 * holds all of
 *   key              the DSTU 4145 private key d, big-endian unsigned bytes;
 *   certificate.der  the card's X.509 certificate (DER);
 *   id               the CKA_ID of the card's objects (binary);
 *   pin              the user PIN (text; one trailing newline is ignored).
 * A card folder gets the next slot ID (from 1, in name order) when first seen and keeps it while the
 * library is loaded. A present card shows a public key and a certificate, and its private key after
 * C_Login. The token digests with GOST 34.311-95 (mechanism 0x80420021, S-box "DKE No. 1", zero
 * start vector) and signs 32-byte digests with DSTU 4145-2002 on the curve over GF(2^257) (mechanism
 * 0x80420031), computing as BouncyCastle's Gost3411Digest and Dstu4145Signer do; the signature is r
 * then s, 32 bytes each, little-endian. C_Initialize and C_Finalize are counted, as the caller
 * initialises on every connection and finalises from its garbage collector. Built for Linux (gcc,
 * OpenSSL's libcrypto); the file keeps the Windows name.
 */
#include <dirent.h>
#include <limits.h>
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>
#include <openssl/crypto.h>
#include <openssl/rand.h>
#include <p11-kit-1/p11-kit/pkcs11.h>
#include "../CardStore/card.h"

#define CKM_GOST34311 0x80420021UL
#define CKM_DSTU4145 0x80420031UL
#define CKK_DSTU4145 0x80420131UL
#define MAX_SLOTS 64
#define MAX_SESSIONS 256
#define MANUFACTURER "Cylezo soft token"

/* ---- Cards, slots and sessions ---- */

enum { PUBLIC_KEY = 1, CERTIFICATE, PRIVATE_KEY };
#define OBJECT(slot, kind) ((CK_OBJECT_HANDLE) (slot) * 4 + (kind))

struct slot {
	char name[256];
	int present, reported, logged_in; /* reported: presence as C_WaitForSlotEvent last told it */
};

struct session {
	CK_SESSION_HANDLE handle; /* 0: free */
	CK_SLOT_ID slot;
	CK_FLAGS flags;
	int finding, found, next, digesting, signing;
	CK_OBJECT_HANDLE objects[3];
	struct gost digest;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static pthread_cond_t finalized = PTHREAD_COND_INITIALIZER;
static unsigned long init_count, generation;
static struct slot slots[MAX_SLOTS];
static CK_ULONG slot_count;
static struct session sessions[MAX_SESSIONS];
static CK_SESSION_HANDLE last_session;

/* Reads one file of the card in a slot (NUL-terminated, to be freed); NULL when it is missing. */
static unsigned char *card_file(CK_SLOT_ID id, const char *file, CK_ULONG *len)
{
	size_t n;
	unsigned char *data = card_read(slots[id - 1].name, file, &n);
	*len = n;
	return data;
}

static int session_count(CK_SLOT_ID id, CK_FLAGS flags)
{
	int n = 0;
	for (int i = 0; i < MAX_SESSIONS; i++)
		n += sessions[i].handle && sessions[i].slot == id && (sessions[i].flags & flags) == flags;
	return n;
}

static void close_sessions(CK_SLOT_ID id)
{
	for (int i = 0; i < MAX_SESSIONS; i++)
		if (sessions[i].slot == id)
			memset(&sessions[i], 0, sizeof sessions[i]);
	slots[id - 1].logged_in = 0;
}

/* Rereads the cards folder: new card folders get the next slot IDs in name order, and a card whose
   files went loses its sessions and login. */
static void scan(void)
{
	struct dirent **list;
	int n = card_list(&list);
	CK_ULONG id;

	for (int i = 0; i < n; i++) {
		for (id = 1; id <= slot_count && strcmp(slots[id - 1].name, list[i]->d_name); id++)
			;
		if (id > slot_count && slot_count < MAX_SLOTS && strlen(list[i]->d_name) < sizeof slots[0].name)
			strcpy(slots[slot_count++].name, list[i]->d_name);
		free(list[i]);
	}
	if (n >= 0)
		free(list);
	for (id = 1; id <= slot_count; id++) {
		int present = card_present(slots[id - 1].name);
		if (slots[id - 1].present && !present)
			close_sessions(id);
		slots[id - 1].present = present;
	}
}

/* The slot with the given ID after a rescan; NULL if there is none. */
static struct slot *slot(CK_SLOT_ID id)
{
	scan();
	return id >= 1 && id <= slot_count ? &slots[id - 1] : NULL;
}

static struct session *session(CK_SESSION_HANDLE h)
{
	for (int i = 0; h && i < MAX_SESSIONS; i++)
		if (sessions[i].handle == h)
			return &sessions[i];
	return NULL;
}

/* The kind of object h if the session may see it, else 0. */
static int object_kind(const struct session *s, CK_OBJECT_HANDLE h)
{
	int kind = h & 3;
	return h / 4 == s->slot && kind && (kind != PRIVATE_KEY || slots[s->slot - 1].logged_in) ? kind : 0;
}

static void pad(unsigned char *field, size_t size, const char *text)
{
	size_t n = strlen(text);
	memset(field, ' ', size);
	memcpy(field, text, n < size ? n : size);
}

/* ---- Objects and their attributes ---- */

static int numeric(CK_ATTRIBUTE_TYPE type)
{
	return type == CKA_CLASS || type == CKA_KEY_TYPE || type == CKA_CERTIFICATE_TYPE;
}

static int boolean(CK_ATTRIBUTE_TYPE type)
{
	return type == CKA_TOKEN || type == CKA_PRIVATE || type == CKA_SIGN || type == CKA_SENSITIVE;
}

/* The value of one attribute of an object of a card, in *value (to be freed). The private key's
   value is never given out. */
static CK_RV attribute(CK_SLOT_ID id, int kind, CK_ATTRIBUTE_TYPE type, unsigned char **value, CK_ULONG *len)
{
	static const CK_ULONG classes[] = { 0, CKO_PUBLIC_KEY, CKO_CERTIFICATE, CKO_PRIVATE_KEY };
	CK_ULONG number = 0;
	CK_BBOOL flag = CK_TRUE;
	const void *src = &flag;
	size_t size = sizeof flag;

	*value = NULL;
	switch (type) {
	case CKA_CLASS:
		number = classes[kind];
		break;
	case CKA_KEY_TYPE:
		if (kind == CERTIFICATE)
			return CKR_ATTRIBUTE_TYPE_INVALID;
		number = CKK_DSTU4145;
		break;
	case CKA_CERTIFICATE_TYPE:
		if (kind != CERTIFICATE)
			return CKR_ATTRIBUTE_TYPE_INVALID;
		number = CKC_X_509;
		break;
	case CKA_TOKEN:
		break;
	case CKA_PRIVATE:
		flag = kind == PRIVATE_KEY;
		break;
	case CKA_SIGN:
	case CKA_SENSITIVE:
		if (kind != PRIVATE_KEY)
			return CKR_ATTRIBUTE_TYPE_INVALID;
		break;
	case CKA_LABEL:
		src = slots[id - 1].name;
		size = strlen(src);
		break;
	case CKA_ID:
		return (*value = card_file(id, "id", len)) ? CKR_OK : CKR_DEVICE_REMOVED;
	case CKA_VALUE:
		if (kind == PRIVATE_KEY)
			return CKR_ATTRIBUTE_SENSITIVE;
		if (kind == PUBLIC_KEY)
			return CKR_ATTRIBUTE_TYPE_INVALID;
		return (*value = card_file(id, "certificate.der", len)) ? CKR_OK : CKR_DEVICE_REMOVED;
	default:
		return CKR_ATTRIBUTE_TYPE_INVALID;
	}
	if (numeric(type)) {
		src = &number;
		size = sizeof number;
	}
	if (!(*value = malloc(size + 1)))
		return CKR_HOST_MEMORY;
	memcpy(*value, src, size);
	*len = size;
	return CKR_OK;
}

/* Whether an object has the template attribute t. Class and types compare as little-endian numbers
   of any length, booleans by truth, the rest byte for byte. */
static int matches(CK_SLOT_ID id, int kind, const CK_ATTRIBUTE *t)
{
	const unsigned char *p = t->pValue;
	unsigned char *v;
	CK_ULONG len, i, x = 0, own;
	int ok = 1;

	if (attribute(id, kind, t->type, &v, &len) != CKR_OK)
		return 0;
	if (!p && t->ulValueLen)
		ok = 0;
	else if (numeric(t->type)) {
		for (i = 0; i < t->ulValueLen; i++)
			if (i < sizeof x)
				x |= (CK_ULONG) p[i] << 8 * i;
			else
				ok &= !p[i];
		memcpy(&own, v, sizeof own);
		ok = ok && t->ulValueLen && x == own;
	} else if (boolean(t->type)) {
		for (i = 0; i < t->ulValueLen; i++)
			x |= p[i];
		ok = !x == !v[0];
	} else
		ok = len == t->ulValueLen && (!len || !memcmp(v, p, len));
	free(v);
	return ok;
}

/* ---- The operations, each run with the state locked ---- */

/* The two-call convention for output: with no buffer only the length is told. */
static CK_RV room_for(CK_BYTE_PTR out, CK_ULONG_PTR len, CK_ULONG need)
{
	CK_ULONG room;
	if (!len)
		return CKR_ARGUMENTS_BAD;
	room = *len;
	*len = need;
	return out && room < need ? CKR_BUFFER_TOO_SMALL : CKR_OK;
}

/* An operation ends unless the output was too small or only its length was asked. */
static int ends(CK_RV rv, CK_BYTE_PTR out)
{
	return rv != CKR_BUFFER_TOO_SMALL && (out || rv != CKR_OK);
}

static CK_RV get_info(CK_INFO_PTR info)
{
	if (!info)
		return CKR_ARGUMENTS_BAD;
	memset(info, 0, sizeof *info);
	info->cryptokiVersion.major = 2;
	info->cryptokiVersion.minor = 40;
	pad(info->manufacturerID, sizeof info->manufacturerID, MANUFACTURER);
	pad(info->libraryDescription, sizeof info->libraryDescription, "Soft token: cards are folders");
	info->libraryVersion.major = 1;
	return CKR_OK;
}

static CK_RV get_slot_list(CK_BBOOL present_only, CK_SLOT_ID_PTR list, CK_ULONG_PTR count)
{
	CK_ULONG n = 0;
	if (!count)
		return CKR_ARGUMENTS_BAD;
	scan();
	for (CK_ULONG id = 1; id <= slot_count; id++)
		if (!present_only || slots[id - 1].present) {
			if (list && n < *count)
				list[n] = id;
			n++;
		}
	if (list && n > *count) {
		*count = n;
		return CKR_BUFFER_TOO_SMALL;
	}
	*count = n;
	return CKR_OK;
}

static CK_RV get_slot_info(CK_SLOT_ID id, CK_SLOT_INFO_PTR info)
{
	struct slot *sl = slot(id);
	if (!sl)
		return CKR_SLOT_ID_INVALID;
	if (!info)
		return CKR_ARGUMENTS_BAD;
	memset(info, 0, sizeof *info);
	pad(info->slotDescription, sizeof info->slotDescription, sl->name);
	pad(info->manufacturerID, sizeof info->manufacturerID, MANUFACTURER);
	info->flags = CKF_REMOVABLE_DEVICE | (sl->present ? CKF_TOKEN_PRESENT : 0);
	info->hardwareVersion.major = info->firmwareVersion.major = 1;
	return CKR_OK;
}

static CK_RV get_token_info(CK_SLOT_ID id, CK_TOKEN_INFO_PTR info)
{
	struct slot *sl = slot(id);
	if (!sl)
		return CKR_SLOT_ID_INVALID;
	if (!info)
		return CKR_ARGUMENTS_BAD;
	if (!sl->present)
		return CKR_TOKEN_NOT_PRESENT;
	memset(info, 0, sizeof *info);
	pad(info->label, sizeof info->label, sl->name);
	pad(info->manufacturerID, sizeof info->manufacturerID, MANUFACTURER);
	pad(info->model, sizeof info->model, "Soft token");
	pad(info->serialNumber, sizeof info->serialNumber, sl->name);
	pad(info->utcTime, sizeof info->utcTime, "");
	info->flags = CKF_RNG | CKF_LOGIN_REQUIRED | CKF_USER_PIN_INITIALIZED | CKF_TOKEN_INITIALIZED;
	info->ulMaxSessionCount = info->ulMaxRwSessionCount = MAX_SESSIONS;
	info->ulSessionCount = session_count(id, 0);
	info->ulRwSessionCount = session_count(id, CKF_RW_SESSION);
	info->ulMaxPinLen = 255;
	info->ulMinPinLen = 1;
	info->ulTotalPublicMemory = info->ulFreePublicMemory = CK_UNAVAILABLE_INFORMATION;
	info->ulTotalPrivateMemory = info->ulFreePrivateMemory = CK_UNAVAILABLE_INFORMATION;
	info->hardwareVersion.major = info->firmwareVersion.major = 1;
	return CKR_OK;
}

static CK_RV get_mechanism_list(CK_SLOT_ID id, CK_MECHANISM_TYPE_PTR list, CK_ULONG_PTR count)
{
	CK_RV rv;
	if (!slot(id))
		return CKR_SLOT_ID_INVALID;
	if ((rv = room_for((CK_BYTE_PTR) list, count, 2)) == CKR_OK && list) {
		list[0] = CKM_GOST34311;
		list[1] = CKM_DSTU4145;
	}
	return rv;
}

static CK_RV get_mechanism_info(CK_SLOT_ID id, CK_MECHANISM_TYPE type, CK_MECHANISM_INFO_PTR info)
{
	if (!slot(id))
		return CKR_SLOT_ID_INVALID;
	if (!info)
		return CKR_ARGUMENTS_BAD;
	if (type != CKM_GOST34311 && type != CKM_DSTU4145)
		return CKR_MECHANISM_INVALID;
	info->ulMinKeySize = info->ulMaxKeySize = type == CKM_DSTU4145 ? 257 : 0;
	info->flags = type == CKM_DSTU4145 ? CKF_SIGN : CKF_DIGEST;
	return CKR_OK;
}

static CK_RV open_session(CK_SLOT_ID id, CK_FLAGS flags, CK_SESSION_HANDLE_PTR handle)
{
	struct slot *sl = slot(id);
	struct session *s = NULL;

	for (int i = 0; i < MAX_SESSIONS && !s; i++)
		if (!sessions[i].handle)
			s = &sessions[i];
	if (!sl)
		return CKR_SLOT_ID_INVALID;
	if (!handle)
		return CKR_ARGUMENTS_BAD;
	if (!(flags & CKF_SERIAL_SESSION))
		return CKR_SESSION_PARALLEL_NOT_SUPPORTED;
	if (!sl->present)
		return CKR_TOKEN_NOT_PRESENT;
	if (!s)
		return CKR_SESSION_COUNT;
	if (++last_session > 0xFFFFFFFFUL)
		last_session = 1;
	memset(s, 0, sizeof *s);
	s->handle = *handle = last_session;
	s->slot = id;
	s->flags = flags & (CKF_SERIAL_SESSION | CKF_RW_SESSION);
	return CKR_OK;
}

static CK_RV close_session(struct session *s)
{
	CK_SLOT_ID id = s->slot;

	memset(s, 0, sizeof *s);
	if (!session_count(id, 0))
		slots[id - 1].logged_in = 0;
	return CKR_OK;
}

static CK_RV close_all_sessions(CK_SLOT_ID id)
{
	if (!slot(id))
		return CKR_SLOT_ID_INVALID;
	close_sessions(id);
	return CKR_OK;
}

static CK_RV get_session_info(struct session *s, CK_SESSION_INFO_PTR info)
{
	int user;
	if (!info)
		return CKR_ARGUMENTS_BAD;
	user = slots[s->slot - 1].logged_in;
	info->slotID = s->slot;
	info->state = s->flags & CKF_RW_SESSION ? (user ? CKS_RW_USER_FUNCTIONS : CKS_RW_PUBLIC_SESSION)
						: (user ? CKS_RO_USER_FUNCTIONS : CKS_RO_PUBLIC_SESSION);
	info->flags = s->flags;
	info->ulDeviceError = 0;
	return CKR_OK;
}

static CK_RV login(struct session *s, CK_USER_TYPE user, CK_UTF8CHAR_PTR pin, CK_ULONG pin_len)
{
	if (!pin && pin_len)
		return CKR_ARGUMENTS_BAD;
	if (user != CKU_USER)
		return CKR_USER_TYPE_INVALID;
	if (slots[s->slot - 1].logged_in)
		return CKR_USER_ALREADY_LOGGED_IN;
	switch (card_check_pin(slots[s->slot - 1].name, pin, pin_len)) {
	case 1:
		slots[s->slot - 1].logged_in = 1;
		return CKR_OK;
	case 0:
		return CKR_PIN_INCORRECT;
	default:
		return CKR_DEVICE_REMOVED;
	}
}

static CK_RV logout(struct session *s)
{
	if (!slots[s->slot - 1].logged_in)
		return CKR_USER_NOT_LOGGED_IN;
	slots[s->slot - 1].logged_in = 0;
	return CKR_OK;
}

/* Collects the visible objects matching the template; a search still open is ended. */
static CK_RV find_objects_init(struct session *s, CK_ATTRIBUTE_PTR t, CK_ULONG n)
{
	if (!t && n)
		return CKR_ARGUMENTS_BAD;
	s->found = s->next = 0;
	for (int kind = PUBLIC_KEY; kind <= PRIVATE_KEY; kind++) {
		CK_ULONG i = 0;
		if (!object_kind(s, OBJECT(s->slot, kind)))
			continue;
		while (i < n && matches(s->slot, kind, &t[i]))
			i++;
		if (i == n)
			s->objects[s->found++] = OBJECT(s->slot, kind);
	}
	s->finding = 1;
	return CKR_OK;
}

static CK_RV find_objects(struct session *s, CK_OBJECT_HANDLE_PTR objects, CK_ULONG max, CK_ULONG_PTR count)
{
	if (!s->finding)
		return CKR_OPERATION_NOT_INITIALIZED;
	if (!count || (!objects && max))
		return CKR_ARGUMENTS_BAD;
	for (*count = 0; *count < max && s->next < s->found; ++*count)
		objects[*count] = s->objects[s->next++];
	return CKR_OK;
}

static CK_RV find_objects_final(struct session *s)
{
	if (!s->finding)
		return CKR_OPERATION_NOT_INITIALIZED;
	s->finding = 0;
	return CKR_OK;
}

/* Fills every attribute it can; the others get CK_UNAVAILABLE_INFORMATION and the first error. */
static CK_RV get_attribute_value(struct session *s, CK_OBJECT_HANDLE h, CK_ATTRIBUTE_PTR t, CK_ULONG n)
{
	CK_RV rv = CKR_OK, one;
	int kind;

	if (!(kind = object_kind(s, h)))
		return CKR_OBJECT_HANDLE_INVALID;
	if (!t && n)
		return CKR_ARGUMENTS_BAD;
	for (CK_ULONG i = 0; i < n; i++) {
		unsigned char *v;
		CK_ULONG len;
		one = attribute(s->slot, kind, t[i].type, &v, &len);
		if (one == CKR_OK && t[i].pValue && t[i].ulValueLen < len)
			one = CKR_BUFFER_TOO_SMALL;
		if (one == CKR_OK) {
			if (t[i].pValue)
				memcpy(t[i].pValue, v, len);
			t[i].ulValueLen = len;
		} else {
			t[i].ulValueLen = CK_UNAVAILABLE_INFORMATION;
			if (rv == CKR_OK)
				rv = one;
		}
		free(v);
	}
	return rv;
}

static CK_RV digest_init(struct session *s, CK_MECHANISM_PTR m)
{
	if (!m)
		return CKR_ARGUMENTS_BAD;
	if (s->digesting)
		return CKR_OPERATION_ACTIVE;
	if (m->mechanism != CKM_GOST34311)
		return CKR_MECHANISM_INVALID;
	memset(&s->digest, 0, sizeof s->digest);
	s->digesting = 1;
	return CKR_OK;
}

static CK_RV digest_update(struct session *s, CK_BYTE_PTR part, CK_ULONG n)
{
	if (!s->digesting)
		return CKR_OPERATION_NOT_INITIALIZED;
	if (!part && n) {
		s->digesting = 0;
		return CKR_ARGUMENTS_BAD;
	}
	gost_update(&s->digest, part, n);
	return CKR_OK;
}

static CK_RV digest_final(struct session *s, CK_BYTE_PTR out, CK_ULONG_PTR len)
{
	CK_RV rv;
	if (!s->digesting)
		return CKR_OPERATION_NOT_INITIALIZED;
	if ((rv = room_for(out, len, 32)) == CKR_OK && out)
		gost_final(&s->digest, out);
	if (ends(rv, out))
		s->digesting = 0;
	return rv;
}

static CK_RV digest(struct session *s, CK_BYTE_PTR data, CK_ULONG n, CK_BYTE_PTR out, CK_ULONG_PTR len)
{
	CK_RV rv;
	if (s->digesting && out && len && *len >= 32 && (rv = digest_update(s, data, n)) != CKR_OK)
		return rv;
	return digest_final(s, out, len);
}

static CK_RV sign_init(struct session *s, CK_MECHANISM_PTR m, CK_OBJECT_HANDLE key)
{
	if (!m)
		return CKR_ARGUMENTS_BAD;
	if (s->signing)
		return CKR_OPERATION_ACTIVE;
	if (m->mechanism != CKM_DSTU4145)
		return CKR_MECHANISM_INVALID;
	if (key != OBJECT(s->slot, PRIVATE_KEY))
		return CKR_KEY_HANDLE_INVALID;
	s->signing = 1;
	return CKR_OK;
}

static CK_RV sign(struct session *s, CK_BYTE_PTR data, CK_ULONG n, CK_BYTE_PTR out, CK_ULONG_PTR len)
{
	unsigned char *key;
	CK_ULONG key_len;
	CK_RV rv;

	if (!s->signing)
		return CKR_OPERATION_NOT_INITIALIZED;
	if (!slots[s->slot - 1].logged_in)
		rv = CKR_USER_NOT_LOGGED_IN;
	else if (!data)
		rv = CKR_ARGUMENTS_BAD;
	else if (n != 32)
		rv = CKR_DATA_LEN_RANGE;
	else if ((rv = room_for(out, len, 64)) == CKR_OK && out) {
		if ((key = card_file(s->slot, "key", &key_len))) {
			rv = dstu_sign(key, key_len, data, out) ? CKR_OK : CKR_FUNCTION_FAILED;
			OPENSSL_cleanse(key, key_len);
			free(key);
		} else
			rv = CKR_DEVICE_REMOVED;
	}
	if (ends(rv, out))
		s->signing = 0;
	return rv;
}

static CK_RV generate_random(struct session *s, CK_BYTE_PTR out, CK_ULONG n)
{
	if ((!out && n) || n > INT_MAX)
		return CKR_ARGUMENTS_BAD;
	return !n || RAND_bytes(out, (int) n) == 1 ? CKR_OK : CKR_FUNCTION_FAILED;
}

/* Tells a slot whose card came or went. Blocking, since the call began, so that every thread that
   waits is told; it polls every 200 ms with the lock released, and gives up when the library is
   finalised. Not blocking, since it was last told (or since initialisation). */
static CK_RV wait_for_slot_event(CK_FLAGS flags, CK_SLOT_ID_PTR id, CK_VOID_PTR reserved)
{
	unsigned long gen = generation;
	int seen[MAX_SLOTS];
	struct timespec until;

	if (!id || reserved)
		return CKR_ARGUMENTS_BAD;
	scan();
	for (int i = 0; i < MAX_SLOTS; i++)
		seen[i] = flags & CKF_DONT_BLOCK ? slots[i].reported : slots[i].present;
	for (;;) {
		for (CK_ULONG i = 1; i <= slot_count; i++)
			if (slots[i - 1].present != seen[i - 1]) {
				slots[i - 1].reported = slots[i - 1].present;
				*id = i;
				return CKR_OK;
			}
		if (flags & CKF_DONT_BLOCK)
			return CKR_NO_EVENT;
		clock_gettime(CLOCK_REALTIME, &until);
		until.tv_nsec += 200000000;
		if (until.tv_nsec >= 1000000000) {
			until.tv_sec++;
			until.tv_nsec -= 1000000000;
		}
		pthread_cond_timedwait(&finalized, &lock, &until);
		if (generation != gen)
			return CKR_CRYPTOKI_NOT_INITIALIZED;
		scan();
	}
}

/* ---- The Cryptoki entry points ---- */

/* Runs call with the state locked, once the library is initialised; IN_SESSION also finds the session
   s named by h. */
#define LOCKED(call)                                                                   \
	do {                                                                           \
		CK_RV rv_;                                                             \
		pthread_mutex_lock(&lock);                                             \
		rv_ = init_count ? (call) : CKR_CRYPTOKI_NOT_INITIALIZED;              \
		pthread_mutex_unlock(&lock);                                           \
		return rv_;                                                            \
	} while (0)
#define IN_SESSION(h, call)                                                            \
	do {                                                                           \
		struct session *s;                                                     \
		LOCKED((s = session(h)) ? (call) : CKR_SESSION_HANDLE_INVALID);        \
	} while (0)

/* Counted: every call succeeds; the first one takes stock of the cards. */
CK_RV C_Initialize(CK_VOID_PTR args)
{
	if (args && ((CK_C_INITIALIZE_ARGS_PTR) args)->pReserved)
		return CKR_ARGUMENTS_BAD;
	pthread_mutex_lock(&lock);
	if (init_count++ == 0) {
		scan();
		for (CK_ULONG i = 0; i < slot_count; i++)
			slots[i].reported = slots[i].present;
	}
	pthread_mutex_unlock(&lock);
	return CKR_OK;
}

/* The last one closes all sessions, logs out every token and wakes C_WaitForSlotEvent. */
CK_RV C_Finalize(CK_VOID_PTR reserved)
{
	CK_RV rv = CKR_OK;
	if (reserved)
		return CKR_ARGUMENTS_BAD;
	pthread_mutex_lock(&lock);
	if (!init_count)
		rv = CKR_CRYPTOKI_NOT_INITIALIZED;
	else if (--init_count == 0) {
		memset(sessions, 0, sizeof sessions);
		for (CK_ULONG i = 0; i < slot_count; i++)
			slots[i].logged_in = 0;
		generation++;
		pthread_cond_broadcast(&finalized);
	}
	pthread_mutex_unlock(&lock);
	return rv;
}

CK_RV C_GetInfo(CK_INFO_PTR info)
{ LOCKED(get_info(info)); }
CK_RV C_GetSlotList(CK_BBOOL present, CK_SLOT_ID_PTR list, CK_ULONG_PTR count)
{ LOCKED(get_slot_list(present, list, count)); }
CK_RV C_GetSlotInfo(CK_SLOT_ID id, CK_SLOT_INFO_PTR info)
{ LOCKED(get_slot_info(id, info)); }
CK_RV C_GetTokenInfo(CK_SLOT_ID id, CK_TOKEN_INFO_PTR info)
{ LOCKED(get_token_info(id, info)); }
CK_RV C_GetMechanismList(CK_SLOT_ID id, CK_MECHANISM_TYPE_PTR list, CK_ULONG_PTR count)
{ LOCKED(get_mechanism_list(id, list, count)); }
CK_RV C_GetMechanismInfo(CK_SLOT_ID id, CK_MECHANISM_TYPE type, CK_MECHANISM_INFO_PTR info)
{ LOCKED(get_mechanism_info(id, type, info)); }
CK_RV C_OpenSession(CK_SLOT_ID id, CK_FLAGS flags, CK_VOID_PTR app, CK_NOTIFY notify, CK_SESSION_HANDLE_PTR h)
{ LOCKED(open_session(id, flags, h)); }
CK_RV C_CloseSession(CK_SESSION_HANDLE h)
{ IN_SESSION(h, close_session(s)); }
CK_RV C_CloseAllSessions(CK_SLOT_ID id)
{ LOCKED(close_all_sessions(id)); }
CK_RV C_GetSessionInfo(CK_SESSION_HANDLE h, CK_SESSION_INFO_PTR info)
{ IN_SESSION(h, get_session_info(s, info)); }
CK_RV C_Login(CK_SESSION_HANDLE h, CK_USER_TYPE user, CK_UTF8CHAR_PTR pin, CK_ULONG len)
{ IN_SESSION(h, login(s, user, pin, len)); }
CK_RV C_Logout(CK_SESSION_HANDLE h)
{ IN_SESSION(h, logout(s)); }
CK_RV C_FindObjectsInit(CK_SESSION_HANDLE h, CK_ATTRIBUTE_PTR t, CK_ULONG n)
{ IN_SESSION(h, find_objects_init(s, t, n)); }
CK_RV C_FindObjects(CK_SESSION_HANDLE h, CK_OBJECT_HANDLE_PTR o, CK_ULONG max, CK_ULONG_PTR n)
{ IN_SESSION(h, find_objects(s, o, max, n)); }
CK_RV C_FindObjectsFinal(CK_SESSION_HANDLE h)
{ IN_SESSION(h, find_objects_final(s)); }
CK_RV C_GetAttributeValue(CK_SESSION_HANDLE h, CK_OBJECT_HANDLE o, CK_ATTRIBUTE_PTR t, CK_ULONG n)
{ IN_SESSION(h, get_attribute_value(s, o, t, n)); }
CK_RV C_DigestInit(CK_SESSION_HANDLE h, CK_MECHANISM_PTR m)
{ IN_SESSION(h, digest_init(s, m)); }
CK_RV C_Digest(CK_SESSION_HANDLE h, CK_BYTE_PTR data, CK_ULONG n, CK_BYTE_PTR out, CK_ULONG_PTR len)
{ IN_SESSION(h, digest(s, data, n, out, len)); }
CK_RV C_DigestUpdate(CK_SESSION_HANDLE h, CK_BYTE_PTR part, CK_ULONG n)
{ IN_SESSION(h, digest_update(s, part, n)); }
CK_RV C_DigestFinal(CK_SESSION_HANDLE h, CK_BYTE_PTR out, CK_ULONG_PTR len)
{ IN_SESSION(h, digest_final(s, out, len)); }
CK_RV C_SignInit(CK_SESSION_HANDLE h, CK_MECHANISM_PTR m, CK_OBJECT_HANDLE key)
{ IN_SESSION(h, sign_init(s, m, key)); }
CK_RV C_Sign(CK_SESSION_HANDLE h, CK_BYTE_PTR data, CK_ULONG n, CK_BYTE_PTR out, CK_ULONG_PTR len)
{ IN_SESSION(h, sign(s, data, n, out, len)); }
CK_RV C_GenerateRandom(CK_SESSION_HANDLE h, CK_BYTE_PTR out, CK_ULONG n)
{ IN_SESSION(h, generate_random(s, out, n)); }
CK_RV C_WaitForSlotEvent(CK_FLAGS flags, CK_SLOT_ID_PTR id, CK_VOID_PTR reserved)
{ LOCKED(wait_for_slot_event(flags, id, reserved)); }

/* Every other entry of the function list. */
static CK_RV not_supported(void)
{
	return CKR_FUNCTION_NOT_SUPPORTED;
}

#define NOT_SUPPORTED(f) .f = (CK_##f) not_supported

static CK_FUNCTION_LIST function_list = {
	.version = { 2, 40 },
	.C_Initialize = C_Initialize, .C_Finalize = C_Finalize, .C_GetInfo = C_GetInfo,
	.C_GetFunctionList = C_GetFunctionList, .C_GetSlotList = C_GetSlotList,
	.C_GetSlotInfo = C_GetSlotInfo, .C_GetTokenInfo = C_GetTokenInfo,
	.C_GetMechanismList = C_GetMechanismList, .C_GetMechanismInfo = C_GetMechanismInfo,
	.C_OpenSession = C_OpenSession, .C_CloseSession = C_CloseSession,
	.C_CloseAllSessions = C_CloseAllSessions, .C_GetSessionInfo = C_GetSessionInfo,
	.C_Login = C_Login, .C_Logout = C_Logout, .C_GetAttributeValue = C_GetAttributeValue,
	.C_FindObjectsInit = C_FindObjectsInit, .C_FindObjects = C_FindObjects,
	.C_FindObjectsFinal = C_FindObjectsFinal, .C_DigestInit = C_DigestInit, .C_Digest = C_Digest,
	.C_DigestUpdate = C_DigestUpdate, .C_DigestFinal = C_DigestFinal, .C_SignInit = C_SignInit,
	.C_Sign = C_Sign, .C_GenerateRandom = C_GenerateRandom, .C_WaitForSlotEvent = C_WaitForSlotEvent,
	NOT_SUPPORTED(C_InitToken), NOT_SUPPORTED(C_InitPIN), NOT_SUPPORTED(C_SetPIN),
	NOT_SUPPORTED(C_GetOperationState), NOT_SUPPORTED(C_SetOperationState),
	NOT_SUPPORTED(C_CreateObject), NOT_SUPPORTED(C_CopyObject), NOT_SUPPORTED(C_DestroyObject),
	NOT_SUPPORTED(C_GetObjectSize), NOT_SUPPORTED(C_SetAttributeValue),
	NOT_SUPPORTED(C_EncryptInit), NOT_SUPPORTED(C_Encrypt), NOT_SUPPORTED(C_EncryptUpdate),
	NOT_SUPPORTED(C_EncryptFinal), NOT_SUPPORTED(C_DecryptInit), NOT_SUPPORTED(C_Decrypt),
	NOT_SUPPORTED(C_DecryptUpdate), NOT_SUPPORTED(C_DecryptFinal), NOT_SUPPORTED(C_DigestKey),
	NOT_SUPPORTED(C_SignUpdate), NOT_SUPPORTED(C_SignFinal), NOT_SUPPORTED(C_SignRecoverInit),
	NOT_SUPPORTED(C_SignRecover), NOT_SUPPORTED(C_VerifyInit), NOT_SUPPORTED(C_Verify),
	NOT_SUPPORTED(C_VerifyUpdate), NOT_SUPPORTED(C_VerifyFinal), NOT_SUPPORTED(C_VerifyRecoverInit),
	NOT_SUPPORTED(C_VerifyRecover), NOT_SUPPORTED(C_DigestEncryptUpdate),
	NOT_SUPPORTED(C_DecryptDigestUpdate), NOT_SUPPORTED(C_SignEncryptUpdate),
	NOT_SUPPORTED(C_DecryptVerifyUpdate), NOT_SUPPORTED(C_GenerateKey),
	NOT_SUPPORTED(C_GenerateKeyPair), NOT_SUPPORTED(C_WrapKey), NOT_SUPPORTED(C_UnwrapKey),
	NOT_SUPPORTED(C_DeriveKey), NOT_SUPPORTED(C_SeedRandom), NOT_SUPPORTED(C_GetFunctionStatus),
	NOT_SUPPORTED(C_CancelFunction),
};

CK_RV C_GetFunctionList(CK_FUNCTION_LIST_PTR_PTR list)
{
	if (!list)
		return CKR_ARGUMENTS_BAD;
	*list = &function_list;
	return CKR_OK;
}
