/*
 * The card store shared by the key carriers' stand-ins (stubs/Pkcs11Token, stubs/CryptoApi,
 * stubs/NkiService): the cards that Pkcs11Token.exe makes, each a folder in the folder that the
 * environment variable CYLEZO_PKCS11_CARDS names, present while it holds all of
 *   key              the DSTU 4145 private key d, big-endian unsigned bytes;
 *   certificate.der  the card's X.509 certificate (DER);
 *   id               the card's ID (the certificate's subject key identifier, binary);
 *   pin              the user PIN (text; one trailing newline is ignored).
 * Also the card's algorithms: GOST 34.311-95 with the S-box "DKE No. 1" and a zero start vector,
 * its GOST 28147-89 block cipher, and DSTU 4145-2002 on the curve over GF(2^257).
 */
#ifndef CARD_H
#define CARD_H

#include <dirent.h>
#include <stddef.h>
#include <stdint.h>
#include <openssl/bn.h>
#include <openssl/ec.h>

extern const char *const card_files[4];

/* The card folders in name order (scandir's list: each entry and the list to be freed), their
   count; -1 when there is no store. */
int card_list(struct dirent ***list);

/* The card folder number i (from 0, in name order; of the present cards only if present_only) into
   name, which holds size bytes (longer names are passed over); 1 if there is one. */
int card_nth(int i, int present_only, char *name, size_t size);

/* One file of a card (NUL-terminated, to be freed); NULL when it is missing. */
unsigned char *card_read(const char *card, const char *file, size_t *len);

/* Whether the card holds all its files. */
int card_present(const char *card);

/* Waits until the card's presence differs from present: 1 then; 0 once timeout_ms passed (negative:
   no limit); -1 when the runtime hosting the caller shuts down (Mono waits at its exit for the
   threads that .NET would end, and a wait for a card could last for ever). Polls every 200 ms. */
int card_wait(const char *card, int present, long timeout_ms);

/* Whether pin (len bytes) is the card's PIN: 1 yes, 0 no, -1 the card is gone. */
int card_check_pin(const char *card, const unsigned char *pin, size_t len);

/* GOST 34.311-95: a zeroed struct gost starts a digest. */
struct gost {
	unsigned char h[32], sum[32], buf[32];
	size_t buffered;
	uint64_t bytes;
};

void gost_update(struct gost *g, const unsigned char *p, size_t n);
void gost_final(struct gost *g, unsigned char out[32]);

/* GOST 28147-89 encryption of one 8-byte block under a 32-byte key, with the same S-box. */
void gost_encrypt(const unsigned char key[32], const unsigned char in[8], unsigned char out[8]);

/* The cards' curve (y^2 + xy = x^3 + b over GF(2^257)) with its base point and order; to be freed. */
EC_GROUP *dstu_curve(BN_CTX *ctx);

/* Signs a 32-byte digest with the private key d (big-endian bytes) into r then s, 32 bytes each,
   little-endian; 1 on success. */
int dstu_sign(const unsigned char *key, size_t key_len, const unsigned char digest[32], unsigned char out[64]);

/* A point of the cards' curve from a DSTU 4145 public key as the certificates hold it (33 bytes: the
   compressed form, little-endian), and back; 1 on success. */
int dstu_point_decode(const EC_GROUP *group, const unsigned char in[33], EC_POINT *p, BN_CTX *ctx);
int dstu_point_encode(const EC_GROUP *group, const EC_POINT *p, unsigned char out[33], BN_CTX *ctx);

#endif
