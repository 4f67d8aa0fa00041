/*
 * Stands in for the key carriers' NKI-service library (nkiserviceuse.dll) that ServiceNKIProvider
 * (ServiceNKIProvider's TalvivioServiceNKI through nkidll) calls: only the nki* functions that the programs' calls
 * reach. Its devices are the card folders of the card store (../CardStore/card.h), which
 * Pkcs11Token.exe makes in the folder named by CYLEZO_PKCS11_CARDS: each folder whose name is
 * shorter than 72 bytes is a device of that name, listed in name order from index 1, and it holds a
 * card while the folder holds all the card's files (the folder's removal takes the card out too).
 * A card's UID is the first 8 bytes of its id, big-endian; its certificate number 1 is
 * certificate.der. A session is opened on a card, its handle counting up from 1 and never reused;
 * it checks the PIN against the card's, and forgets it when a call finds the card gone. Signatures
 * are DSTU 4145 with the card's key over a GOST 34.311 digest: r then s, 32 bytes each,
 * little-endian (crypto parameter 3 is their length). Every function returns 0 or one of the
 * error codes below, which nkiErrorMsgLang tells in Russian. Built for Linux (gcc, OpenSSL's
 * libcrypto); the file keeps the Windows name.
 */
#include <pthread.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <openssl/crypto.h>
#include <openssl/rand.h>
#include "../CardStore/card.h"

#define NAME_SIZE 72 /* the callers' device name buffers */
#define MAX_SESSIONS 256
#define HALF_SIGNATURE 32
#define AUTH_DATA 8 /* the server's challenge (VerificationBussinesService.Connect) */
#define AUTH_RANDOM 16

enum {
	NKI_OK, NKI_NO_DEVICE, NKI_NO_CARD, NKI_BAD_HANDLE, NKI_WRONG_PIN, NKI_PIN_NOT_CHECKED,
	NKI_NO_CERTIFICATE, NKI_BAD_PARAMETER, NKI_NO_UID, NKI_TOO_MANY_SESSIONS, NKI_DS_NOT_INITIALIZED,
	NKI_SIGN_FAILED, NKI_SHUTDOWN
};

static const char *const messages[] = {
	"Операция выполнена успешно",
	"Устройство не найдено",
	"В устройстве нет карточки",
	"Неверный дескриптор сессии",
	"Неверный ПИН-код",
	"ПИН-код не проверен",
	"На карточке нет сертификата с таким номером",
	"Неверный параметр",
	"Карточка с таким UID не найдена",
	"Слишком много открытых сессий",
	"Подпись не инициализирована",
	"Ошибка формирования подписи",
	"Ожидание прервано: процесс завершается" };

struct session {
	int32_t handle; /* 0: free */
	char card[NAME_SIZE];
	int pin_checked, ds_initialized;
};

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static struct session sessions[MAX_SESSIONS];
static int32_t last_handle;

/* ---- Devices and cards ---- */

/* NKI_OK when the device exists and holds a card. */
static int device_state(const char *name)
{
	char other[NAME_SIZE];

	for (int i = 0; name && card_nth(i, 0, other, NAME_SIZE); i++)
		if (!strcmp(name, other))
			return card_present(name) ? NKI_OK : NKI_NO_CARD;
	return NKI_NO_DEVICE;
}

/* The card's UID: the first 8 bytes of its id, big-endian. */
static int card_uid(const char *card, int64_t *uid)
{
	size_t n;
	unsigned char *id = card_read(card, "id", &n);
	uint64_t x = 0;

	if (!id)
		return 0;
	for (size_t i = 0; i < 8; i++)
		x = x << 8 | (i < n ? id[i] : 0);
	free(id);
	*uid = (int64_t) x;
	return 1;
}

/* ---- Sessions, each used with the state locked ---- */

/* The session with handle h if its card is in; otherwise NULL and the error in *rv. A session that
   finds its card gone forgets the PIN. */
static struct session *session(int32_t h, int *rv)
{
	for (int i = 0; h > 0 && i < MAX_SESSIONS; i++)
		if (sessions[i].handle == h) {
			if (card_present(sessions[i].card))
				return &sessions[i];
			sessions[i].pin_checked = sessions[i].ds_initialized = 0;
			*rv = NKI_NO_CARD;
			return NULL;
		}
	*rv = NKI_BAD_HANDLE;
	return NULL;
}

/* A new session on the device's card; the one *handle named, if open, is closed. */
static int open_session(int32_t *handle, const char *name)
{
	struct session *s = NULL;
	int rv = device_state(name);

	if (rv)
		return rv;
	for (int i = 0; i < MAX_SESSIONS; i++)
		if (*handle > 0 && sessions[i].handle == *handle)
			memset(&sessions[i], 0, sizeof sessions[i]);
	for (int i = 0; i < MAX_SESSIONS && !s; i++)
		if (!sessions[i].handle)
			s = &sessions[i];
	if (!s)
		return NKI_TOO_MANY_SESSIONS;
	s->handle = *handle = ++last_handle;
	strcpy(s->card, name);
	return NKI_OK;
}

/* The handle names no session afterwards. */
static int close_session(int32_t *handle)
{
	int rv = NKI_BAD_HANDLE;

	for (int i = 0; *handle > 0 && i < MAX_SESSIONS; i++)
		if (sessions[i].handle == *handle) {
			memset(&sessions[i], 0, sizeof sessions[i]);
			rv = NKI_OK;
		}
	*handle = -1;
	return rv;
}

static int check_pin(int32_t h, const char *pin, int32_t len)
{
	int rv;
	struct session *s = session(h, &rv);

	if (!s)
		return rv;
	if (!pin || len < 0)
		return NKI_BAD_PARAMETER;
	switch (card_check_pin(s->card, (const unsigned char *) pin, len)) {
	case 1:
		s->pin_checked = 1;
		return NKI_OK;
	case 0:
		s->pin_checked = 0;
		return NKI_WRONG_PIN;
	default:
		return NKI_NO_CARD;
	}
}

/* Reads certificate index of the session's card: its size, and its bytes when out is given. */
static int certificate(int32_t h, unsigned char index, unsigned char *out, int32_t *size)
{
	int rv;
	struct session *s = session(h, &rv);
	unsigned char *der;
	size_t n;

	if (!s)
		return rv;
	if (index != 1)
		return NKI_NO_CERTIFICATE;
	if (!(der = card_read(s->card, "certificate.der", &n)))
		return NKI_NO_CARD;
	if (out)
		memcpy(out, der, n);
	if (size)
		*size = n;
	free(der);
	return NKI_OK;
}

static int init_ds(int32_t h)
{
	int rv;
	struct session *s = session(h, &rv);

	if (!s)
		return rv;
	s->ds_initialized = 1;
	return NKI_OK;
}

/* Only the size of parameter 3, the length of r and of s, which is all the callers ask. */
static int crypto_params(int32_t h, unsigned char index, unsigned char *param, int32_t *size)
{
	int rv;

	if (!session(h, &rv))
		return rv;
	if (index != 3 || param || !size)
		return NKI_BAD_PARAMETER;
	*size = HALF_SIGNATURE;
	return NKI_OK;
}

/* Signs a digest with the card's key once the PIN is checked. */
static int sign(struct session *s, const unsigned char digest[32], unsigned char ds[2 * HALF_SIGNATURE])
{
	unsigned char *key;
	size_t n;
	int ok;

	if (!s->pin_checked)
		return NKI_PIN_NOT_CHECKED;
	if (!(key = card_read(s->card, "key", &n)))
		return NKI_NO_CARD;
	ok = dstu_sign(key, n, digest, ds);
	OPENSSL_cleanse(key, n);
	free(key);
	return ok ? NKI_OK : NKI_SIGN_FAILED;
}

/* Signs the 32-byte hash given, or the GOST 34.311 digest of size bytes of data, after nkiInitDS. */
static int sign_ds(int32_t h, const unsigned char *hash, const unsigned char *data, int32_t size, unsigned char *ds)
{
	int rv;
	struct session *s = session(h, &rv);
	struct gost g = { 0 };
	unsigned char digest[32];

	if (!s)
		return rv;
	if (!s->ds_initialized)
		return NKI_DS_NOT_INITIALIZED;
	s->ds_initialized = 0;
	if (!ds || (!hash && (!data || size < 0)))
		return NKI_BAD_PARAMETER;
	if (!hash) {
		gost_update(&g, data, size);
		gost_final(&g, digest);
		hash = digest;
	}
	return sign(s, hash, ds);
}

/* 16 random bytes, then the signature of the digest of them followed by the 8 bytes of the
   challenge. */
static int authenticate(int32_t h, const unsigned char *challenge, unsigned char *result)
{
	int rv;
	struct session *s = session(h, &rv);
	struct gost g = { 0 };
	unsigned char digest[32];

	if (!s)
		return rv;
	if (!challenge || !result)
		return NKI_BAD_PARAMETER;
	if (!s->pin_checked)
		return NKI_PIN_NOT_CHECKED;
	if (RAND_bytes(result, AUTH_RANDOM) != 1)
		return NKI_SIGN_FAILED;
	gost_update(&g, result, AUTH_RANDOM);
	gost_update(&g, challenge, AUTH_DATA);
	gost_final(&g, digest);
	return sign(s, digest, result + AUTH_RANDOM);
}

/* ---- The library's functions ---- */

#define LOCKED(call)                                   \
	do {                                           \
		int rv_;                               \
		pthread_mutex_lock(&lock);             \
		rv_ = (call);                          \
		pthread_mutex_unlock(&lock);           \
		return rv_;                            \
	} while (0)

int32_t nkiEnumDevices(int32_t index, int32_t only_with_card, char *name)
{
	return name && card_nth(index - 1, only_with_card, name, NAME_SIZE) ? NKI_OK : NKI_NO_DEVICE;
}

int32_t nkiGetCardUIDFromDeviceName(const char *name, int64_t *uid)
{
	int rv = device_state(name);

	if (rv)
		return rv;
	if (!uid)
		return NKI_BAD_PARAMETER;
	return card_uid(name, uid) ? NKI_OK : NKI_NO_CARD;
}

/* The first device whose card has the UID. */
int32_t nkiGetDeviceNameFromCardUID(char *name, int64_t uid)
{
	char card[NAME_SIZE];
	int64_t own;

	if (!name)
		return NKI_BAD_PARAMETER;
	for (int i = 0; card_nth(i, 1, card, NAME_SIZE); i++)
		if (card_uid(card, &own) && own == uid) {
			strcpy(name, card);
			return NKI_OK;
		}
	name[0] = 0;
	return NKI_NO_UID;
}

/* The parameters (application marker, priority, PIN prompt) change nothing here. */
int32_t nkiOpenSessionEx(int32_t *handle, const char *name, const char *params)
{
	if (!handle)
		return NKI_BAD_PARAMETER;
	LOCKED(open_session(handle, name));
}

int32_t nkiCloseSessionEx(int32_t *handle)
{
	if (!handle)
		return NKI_BAD_PARAMETER;
	LOCKED(close_session(handle));
}

int32_t nkiCheckPINEx(int32_t handle, const char *pin, int32_t len)
{ LOCKED(check_pin(handle, pin, len)); }

int32_t nkiGetCertSize(int32_t handle, unsigned char index, int32_t *size)
{
	if (!size)
		return NKI_BAD_PARAMETER;
	LOCKED(certificate(handle, index, NULL, size));
}

int32_t nkiGetCert(int32_t handle, unsigned char index, unsigned char *cert)
{
	if (!cert)
		return NKI_BAD_PARAMETER;
	LOCKED(certificate(handle, index, cert, NULL));
}

int32_t nkiInitDS(int32_t handle, const unsigned char *params)
{ LOCKED(init_ds(handle)); }

int32_t nkiGetCryptoParams(int32_t handle, unsigned char index, unsigned char *param, int32_t *size)
{ LOCKED(crypto_params(handle, index, param, size)); }

int32_t nkiSignHash(int32_t handle, const unsigned char *hash, unsigned char *ds)
{
	if (!hash)
		return NKI_BAD_PARAMETER;
	LOCKED(sign_ds(handle, hash, NULL, 0, ds));
}

int32_t nkiSignData(int32_t handle, const unsigned char *data, int32_t size, unsigned char *ds)
{ LOCKED(sign_ds(handle, NULL, data, size, ds)); }

int32_t nkiDoAuthentification(int32_t handle, const unsigned char *challenge, unsigned char *result)
{ LOCKED(authenticate(handle, challenge, result)); }

/* Waits, unlocked, until the device's card is put in (*status 1) or taken out (0); gives up when
   the runtime shuts down. */
int32_t nkiWaitChangeCardStatus(const char *name, int32_t *status)
{
	int present;

	if (!name || !status)
		return NKI_BAD_PARAMETER;
	present = card_present(name);
	if (card_wait(name, present, -1) < 0)
		return NKI_SHUTDOWN;
	*status = !present;
	return NKI_OK;
}

/* One language for every language ID; msg holds 255 bytes. */
int32_t nkiErrorMsgLang(int32_t error, int32_t lang, char *msg)
{
	if (!msg)
		return NKI_BAD_PARAMETER;
	if (error >= 0 && error < (int32_t) (sizeof messages / sizeof messages[0])) {
		snprintf(msg, 255, "%s", messages[error]);
		return NKI_OK;
	}
	snprintf(msg, 255, "Неизвестный код ошибки %d", error);
	return NKI_BAD_PARAMETER;
}
