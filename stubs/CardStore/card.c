/* The card store and the cards' algorithms, shared by the key carriers' stand-ins (see card.h).
   Built for Linux with OpenSSL's libcrypto. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <limits.h>
#include <time.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <openssl/crypto.h>
#include "card.h"

/* ---- Cards ---- */

const char *const card_files[4] = { "key", "certificate.der", "id", "pin" };

static int card_path(char *path, const char *card, const char *file)
{
	const char *dir = getenv("CYLEZO_PKCS11_CARDS");
	return dir && snprintf(path, PATH_MAX, "%s/%s/%s", dir, card, file) < PATH_MAX;
}

unsigned char *card_read(const char *card, const char *file, size_t *len)
{
	char path[PATH_MAX];
	unsigned char *data = NULL;
	FILE *f;
	long size;

	if (!card_path(path, card, file) || !(f = fopen(path, "rb")))
		return NULL;
	if (fseek(f, 0, SEEK_END) == 0 && (size = ftell(f)) >= 0 && fseek(f, 0, SEEK_SET) == 0
	    && (data = malloc(size + 1)) && fread(data, 1, size, f) == (size_t) size) {
		data[size] = 0;
		*len = size;
	} else {
		free(data);
		data = NULL;
	}
	fclose(f);
	return data;
}

int card_present(const char *card)
{
	char path[PATH_MAX];
	for (int i = 0; i < 4; i++)
		if (!card_path(path, card, card_files[i]) || access(path, R_OK) != 0)
			return 0;
	return 1;
}

int card_wait(const char *card, int present, long timeout_ms)
{
	int (*shutting_down)(void) = (int (*)(void)) dlsym(RTLD_DEFAULT, "mono_runtime_is_shutting_down");
	const struct timespec step = { 0, 200000000 };

	for (long waited = 0; timeout_ms < 0 || waited < timeout_ms; waited += 200) {
		if (card_present(card) != present)
			return 1;
		if (shutting_down && shutting_down())
			return -1;
		nanosleep(&step, NULL);
	}
	return card_present(card) != present;
}

int card_check_pin(const char *card, const unsigned char *pin, size_t len)
{
	size_t n;
	unsigned char *expected = card_read(card, "pin", &n);
	int ok;

	if (!expected)
		return -1;
	if (n && expected[n - 1] == '\n')
		n--;
	ok = n == len && (!n || !memcmp(expected, pin, n));
	OPENSSL_cleanse(expected, n);
	free(expected);
	return ok;
}

static int card_folder(const struct dirent *e)
{
	return e->d_name[0] != '.' && (e->d_type == DT_DIR || e->d_type == DT_LNK || e->d_type == DT_UNKNOWN);
}

static int by_name(const struct dirent **a, const struct dirent **b)
{
	return strcmp((*a)->d_name, (*b)->d_name);
}

int card_list(struct dirent ***list)
{
	const char *dir = getenv("CYLEZO_PKCS11_CARDS");
	return dir ? scandir(dir, list, card_folder, by_name) : -1;
}

int card_nth(int i, int present_only, char *name, size_t size)
{
	struct dirent **list;
	int n = card_list(&list), found = 0;

	for (int j = 0; j < n; j++) {
		if (!found && strlen(list[j]->d_name) < size && (!present_only || card_present(list[j]->d_name)) && i-- == 0) {
			strcpy(name, list[j]->d_name);
			found = 1;
		}
		free(list[j]);
	}
	if (n >= 0)
		free(list);
	return found;
}

/* ---- GOST 34.311-95: GOST R 34.11-94 over GOST 28147-89 with the S-box below ---- */

/* The "DKE No. 1" S-box as the project keeps it: table k (for bits 4k..4k+3 of a word) is the low
   nibble of bytes 16(k/2)..16(k/2)+15 when k is even, the high nibble when k is odd. */
static const unsigned char sbox[64] = {
	0x8A, 0x09, 0xCD, 0x46, 0x9E, 0x6B, 0x74, 0xB5, 0x2F, 0x31, 0x13, 0xFC, 0x57, 0xE0, 0xA8, 0xD2,
	0x3F, 0x86, 0xD5, 0x98, 0x6E, 0xBB, 0xFA, 0x04, 0x2C, 0x50, 0xC3, 0xA7, 0x42, 0xE9, 0x11, 0x7D,
	0x2F, 0x88, 0x9E, 0x79, 0x57, 0xF2, 0x00, 0xBD, 0xCC, 0x16, 0xD1, 0xE5, 0xAB, 0x34, 0x63, 0x4A,
	0x13, 0x28, 0x3B, 0xE5, 0x66, 0xD4, 0xBE, 0x8A, 0xF2, 0xAC, 0xC1, 0x57, 0x79, 0x9F, 0x0D, 0x40 };

static uint32_t le32(const unsigned char *p)
{
	return p[0] | (uint32_t) p[1] << 8 | (uint32_t) p[2] << 16 | (uint32_t) p[3] << 24;
}

static void put_le32(unsigned char *p, uint32_t x)
{
	for (int i = 0; i < 4; i++)
		p[i] = x >> 8 * i;
}

/* One round function of GOST 28147-89: add the key word, substitute, rotate left by 11. */
static uint32_t gost_round(uint32_t n, uint32_t key)
{
	uint32_t x = n + key, y = 0;
	for (int k = 0; k < 8; k++) {
		unsigned char b = sbox[(k >> 1) * 16 + (x >> 4 * k & 15)];
		y |= (uint32_t) (k & 1 ? b >> 4 : b & 15) << 4 * k;
	}
	return y << 11 | y >> 21;
}

/* GOST 28147-89 encryption of one 8-byte block (key words 0..7 three times, then 7..0). */
void gost_encrypt(const unsigned char key[32], const unsigned char in[8], unsigned char out[8])
{
	uint32_t n1 = le32(in), n2 = le32(in + 4), t;
	for (int i = 0; i < 31; i++) {
		t = n1;
		n1 = n2 ^ gost_round(n1, le32(key + 4 * (i < 24 ? i & 7 : 31 - i)));
		n2 = t;
	}
	n2 ^= gost_round(n1, le32(key));
	put_le32(out, n1);
	put_le32(out + 4, n2);
}

/* Transform A: the four 8-byte words move down one, the top one becomes y1 ^ y2. */
static void gost_a(unsigned char y[32])
{
	unsigned char t[8];
	for (int j = 0; j < 8; j++)
		t[j] = y[j] ^ y[j + 8];
	memmove(y, y + 8, 24);
	memcpy(y + 24, t, 8);
}

/* Transform psi on sixteen 16-bit words: they move down one and words 0,1,2,3,12,15 XORed go on top. */
static void gost_psi(unsigned char s[32])
{
	static const int taps[] = { 0, 1, 2, 3, 12, 15 };
	unsigned x = 0;
	for (int i = 0; i < 6; i++)
		x ^= s[2 * taps[i]] | s[2 * taps[i] + 1] << 8;
	memmove(s, s + 2, 30);
	s[30] = x;
	s[31] = x >> 8;
}

/* The step function: H becomes psi^61(H ^ psi(M ^ psi^12(S))), S being H enciphered under four keys. */
static void gost_step(struct gost *g, const unsigned char m[32])
{
	static const unsigned char c2[32] = {
		0x00, 0xFF, 0x00, 0xFF, 0x00, 0xFF, 0x00, 0xFF, 0xFF, 0x00, 0xFF, 0x00, 0xFF, 0x00, 0xFF, 0x00,
		0x00, 0xFF, 0xFF, 0x00, 0xFF, 0x00, 0x00, 0xFF, 0xFF, 0x00, 0x00, 0x00, 0xFF, 0xFF, 0x00, 0xFF };
	unsigned char u[32], v[32], key[32], s[32];
	int i, j;

	memcpy(u, g->h, 32);
	memcpy(v, m, 32);
	for (i = 0; i < 4; i++) {
		if (i > 0) {
			gost_a(u);
			if (i == 2)
				for (j = 0; j < 32; j++)
					u[j] ^= c2[j];
			gost_a(v);
			gost_a(v);
		}
		for (j = 0; j < 32; j++) /* key = P(u ^ v) */
			key[j] = u[(j >> 2) + 8 * (j & 3)] ^ v[(j >> 2) + 8 * (j & 3)];
		gost_encrypt(key, g->h + 8 * i, s + 8 * i);
	}
	for (i = 0; i < 12; i++)
		gost_psi(s);
	for (j = 0; j < 32; j++)
		s[j] ^= m[j];
	gost_psi(s);
	for (j = 0; j < 32; j++)
		s[j] ^= g->h[j];
	for (i = 0; i < 61; i++)
		gost_psi(s);
	memcpy(g->h, s, 32);
}

/* Hashes the buffered block, adding it to the 256-bit little-endian checksum. */
static void gost_block(struct gost *g)
{
	unsigned carry = 0;
	for (int i = 0; i < 32; i++) {
		carry += g->sum[i] + g->buf[i];
		g->sum[i] = carry;
		carry >>= 8;
	}
	gost_step(g, g->buf);
}

void gost_update(struct gost *g, const unsigned char *p, size_t n)
{
	g->bytes += n;
	while (n > 0) {
		size_t take = 32 - g->buffered < n ? 32 - g->buffered : n;
		memcpy(g->buf + g->buffered, p, take);
		g->buffered += take;
		p += take;
		n -= take;
		if (g->buffered == 32) {
			gost_block(g);
			g->buffered = 0;
		}
	}
}

/* Pads the last block with zeros, then hashes the bit length and the checksum. */
void gost_final(struct gost *g, unsigned char out[32])
{
	unsigned char length[32] = { 0 };
	for (int i = 0; i < 8; i++)
		length[i] = g->bytes * 8 >> 8 * i;
	if (g->buffered) {
		memset(g->buf + g->buffered, 0, 32 - g->buffered);
		gost_block(g);
	}
	gost_step(g, length);
	gost_step(g, g->sum);
	memcpy(out, g->h, 32);
}

/* ---- DSTU 4145-2002 on the curve over GF(2^257) ---- */

/* BouncyCastle's Dstu4145NamedCurves curve 6 (OID 1.2.804.2.1.1.1.1.3.1.1.2.6):
   y^2 + xy = x^3 + b, f(x) = x^257 + x^12 + 1, base point G of order n. */
static const char curve_b[] = "1CEF494720115657E18F938D7A7942394FF9425C1458C57861F9EEA6ADBE3BE10",
	curve_n[] = "800000000000000000000000000000006759213AF182E987D3E17714907D470D",
	curve_gx[] = "02A29EF207D0E9B6C55CD260B306C7E007AC491CA1B10C62334A9E8DCD8D20FB7",
	curve_gy[] = "10686D41FF744D4449FCCF6D8EEA03102E6812C93A9D60B978B702CF156D814EF";

EC_GROUP *dstu_curve(BN_CTX *ctx)
{
	EC_GROUP *group = NULL;
	EC_POINT *g = NULL;
	BIGNUM *f, *a, *b, *n, *x, *y;
	int ok = 0;

	BN_CTX_start(ctx);
	f = BN_CTX_get(ctx), a = BN_CTX_get(ctx), b = BN_CTX_get(ctx), n = BN_CTX_get(ctx);
	x = BN_CTX_get(ctx), y = BN_CTX_get(ctx);
	ok = y && BN_set_bit(f, 257) && BN_set_bit(f, 12) && BN_set_bit(f, 0)
	     && BN_hex2bn(&b, curve_b) && BN_hex2bn(&n, curve_n)
	     && BN_hex2bn(&x, curve_gx) && BN_hex2bn(&y, curve_gy)
	     && (group = EC_GROUP_new_curve_GF2m(f, a, b, ctx)) && (g = EC_POINT_new(group))
	     && EC_POINT_set_affine_coordinates(group, g, x, y, ctx) && EC_GROUP_set_generator(group, g, n, NULL);
	EC_POINT_free(g);
	BN_CTX_end(ctx);
	if (!ok) {
		EC_GROUP_free(group);
		group = NULL;
	}
	return group;
}

/* As Dstu4145Signer does: h = reversed digest as a field element (1 if zero); for random e in
   [1, n-1], r = x(eG)*h as an integer cut to bitlen(n)-1 bits and s = (e + d*r) mod n, retrying on
   zeros. */
int dstu_sign(const unsigned char *key, size_t key_len, const unsigned char digest[32], unsigned char out[64])
{
	BN_CTX *ctx = BN_CTX_new();
	EC_GROUP *group = NULL;
	EC_POINT *p = NULL;
	BIGNUM *f, *x, *d, *h, *e, *r, *s;
	const BIGNUM *n;
	unsigned char reversed[32];
	int ok = 0;

	if (!ctx)
		return 0;
	BN_CTX_start(ctx);
	f = BN_CTX_get(ctx), x = BN_CTX_get(ctx), d = BN_CTX_get(ctx), h = BN_CTX_get(ctx);
	e = BN_CTX_get(ctx), r = BN_CTX_get(ctx), s = BN_CTX_get(ctx);
	if (!s || !(group = dstu_curve(ctx)) || !(p = EC_POINT_new(group))
	    || !EC_GROUP_get_curve(group, f, NULL, NULL, ctx) || !BN_bin2bn(key, key_len, d))
		goto done;
	n = EC_GROUP_get0_order(group);
	for (int i = 0; i < 32; i++)
		reversed[i] = digest[31 - i];
	if (!BN_bin2bn(reversed, 32, h) || (BN_is_zero(h) && !BN_one(h)))
		goto done; /* 256 bits already fit the 257-bit field */
	do {
		do
			if (!BN_priv_rand_range(e, n))
				goto done;
		while (BN_is_zero(e));
		if (!EC_POINT_mul(group, p, e, NULL, NULL, ctx)
		    || !EC_POINT_get_affine_coordinates(group, p, x, NULL, ctx))
			goto done;
		if (BN_is_zero(x))
			continue;
		if (!BN_GF2m_mod_mul(r, h, x, f, ctx))
			goto done;
		if (BN_num_bits(r) >= BN_num_bits(n))
			BN_mask_bits(r, BN_num_bits(n) - 1);
		if (BN_is_zero(r))
			continue;
		if (!BN_mod_mul(s, d, r, n, ctx) || !BN_mod_add(s, s, e, n, ctx))
			goto done;
	} while (BN_is_zero(x) || BN_is_zero(r) || BN_is_zero(s));
	ok = BN_bn2lebinpad(r, out, 32) == 32 && BN_bn2lebinpad(s, out + 32, 32) == 32;
done:
	BN_clear(d);
	BN_clear(e);
	EC_POINT_free(p);
	EC_GROUP_free(group);
	BN_CTX_end(ctx);
	BN_CTX_free(ctx);
	return ok;
}

/* ---- DSTU 4145 public keys: x, with its lowest bit replaced by the trace of y/x ---- */

/* The trace of a in the field of the polynomial f (0 or 1); -1 on failure. */
static int gf2m_trace(const BIGNUM *a, const BIGNUM *f, BN_CTX *ctx)
{
	BIGNUM *t, *s;
	int ok;

	BN_CTX_start(ctx);
	t = BN_CTX_get(ctx), s = BN_CTX_get(ctx);
	ok = s && BN_copy(t, a) && BN_copy(s, a);
	for (int i = 1; ok && i < BN_num_bits(f) - 1; i++)
		ok = BN_GF2m_mod_sqr(t, t, f, ctx) && BN_GF2m_add(s, s, t);
	ok = ok ? BN_is_one(s) : -1;
	BN_CTX_end(ctx);
	return ok;
}

static void flip_lowest_bit(BIGNUM *a)
{
	if (BN_is_bit_set(a, 0))
		BN_clear_bit(a, 0);
	else
		BN_set_bit(a, 0);
}

/* As Dstu4145PointEncoder does: x gets back the trace of a, then y = xz with z^2 + z = x + a + b/x^2
   and the trace of z the lowest bit given. */
int dstu_point_decode(const EC_GROUP *group, const unsigned char in[33], EC_POINT *p, BN_CTX *ctx)
{
	unsigned char be[33];
	BIGNUM *f, *a, *b, *x, *t, *z;
	int k = in[0] & 1, ok;

	for (int i = 0; i < 33; i++)
		be[i] = in[32 - i];
	BN_CTX_start(ctx);
	f = BN_CTX_get(ctx), a = BN_CTX_get(ctx), b = BN_CTX_get(ctx);
	x = BN_CTX_get(ctx), t = BN_CTX_get(ctx), z = BN_CTX_get(ctx);
	ok = z && EC_GROUP_get_curve(group, f, a, b, ctx) && BN_bin2bn(be, 33, x) && !BN_is_zero(x);
	if (ok && gf2m_trace(x, f, ctx) != BN_is_one(a))
		flip_lowest_bit(x);
	ok = ok && BN_GF2m_mod_sqr(t, x, f, ctx) && BN_GF2m_mod_div(t, b, t, f, ctx) && BN_GF2m_add(t, t, a)
	     && BN_GF2m_add(t, t, x) && BN_GF2m_mod_solve_quad(z, t, f, ctx);
	if (ok && gf2m_trace(z, f, ctx) != k)
		flip_lowest_bit(z);
	ok = ok && BN_GF2m_mod_mul(t, x, z, f, ctx) && EC_POINT_set_affine_coordinates(group, p, x, t, ctx);
	BN_CTX_end(ctx);
	return ok;
}

int dstu_point_encode(const EC_GROUP *group, const EC_POINT *p, unsigned char out[33], BN_CTX *ctx)
{
	unsigned char be[33];
	BIGNUM *f, *x, *y;
	int trace = -1;

	BN_CTX_start(ctx);
	f = BN_CTX_get(ctx), x = BN_CTX_get(ctx), y = BN_CTX_get(ctx);
	if (y && EC_GROUP_get_curve(group, f, NULL, NULL, ctx) && EC_POINT_get_affine_coordinates(group, p, x, y, ctx)
	    && !BN_is_zero(x) && BN_GF2m_mod_div(y, y, x, f, ctx) && BN_bn2binpad(x, be, 33) == 33)
		trace = gf2m_trace(y, f, ctx);
	BN_CTX_end(ctx);
	if (trace < 0)
		return 0;
	be[32] = (be[32] & 0xFE) | trace;
	for (int i = 0; i < 33; i++)
		out[i] = be[32 - i];
	return 1;
}
