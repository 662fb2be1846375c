/*
 * Stand-in for 3des.dll, the triple DES library of the security plug-in, which can't be had here.
 * des_Encrypt/des_Decrypt(keyOne, keyTwo, input) do two-key triple DES (EDE with keyOne, keyTwo,
 * keyOne; ECB, PKCS#7 padding) through OpenSSL's libcrypto. Each key is the first 8 bytes of its
 * text, padded with zero bytes. The cipher text is passed as upper-case hex. A decryption that fails
 * (not hex, wrong key) gives an empty string. The result is allocated with malloc, which is what
 * Mono's marshaller frees a returned string with.
 */
#include <stdlib.h>
#include <string.h>
#include <openssl/evp.h>

static void key_part(const char *text, unsigned char *part)
{
	size_t length = text != NULL ? strlen(text) : 0;
	memset(part, 0, 8);
	memcpy(part, text, length < 8 ? length : 8);
}

/* Runs the cipher over in; returns the output (malloc'd, NUL-terminated) or NULL. */
static unsigned char *run_cipher(const char *keyOne, const char *keyTwo, const unsigned char *in, int inLength, int encrypt, int *outLength)
{
	unsigned char key[16];
	unsigned char *out = malloc(inLength + 16 + 1);
	EVP_CIPHER_CTX *ctx = EVP_CIPHER_CTX_new();
	int length = 0, last = 0;

	key_part(keyOne, key);
	key_part(keyTwo, key + 8);
	if (out == NULL || ctx == NULL
		|| !EVP_CipherInit_ex(ctx, EVP_des_ede_ecb(), NULL, key, NULL, encrypt)
		|| !EVP_CipherUpdate(ctx, out, &length, in, inLength)
		|| !EVP_CipherFinal_ex(ctx, out + length, &last))
	{
		free(out);
		out = NULL;
	}
	else
	{
		*outLength = length + last;
		out[*outLength] = 0;
	}
	EVP_CIPHER_CTX_free(ctx);
	return out;
}

static char *copy(const char *text)
{
	char *result = malloc(strlen(text) + 1);
	if (result != NULL)
		strcpy(result, text);
	return result;
}

char *des_Encrypt(const char *keyOne, const char *keyTwo, const char *input)
{
	static const char digits[] = "0123456789ABCDEF";
	int length = 0, i;
	unsigned char *cipher = run_cipher(keyOne, keyTwo, (const unsigned char *) (input != NULL ? input : ""), input != NULL ? (int) strlen(input) : 0, 1, &length);
	char *hex;

	if (cipher == NULL)
		return copy("");
	hex = malloc(2 * length + 1);
	if (hex != NULL)
	{
		for (i = 0; i < length; i++)
		{
			hex[2 * i] = digits[cipher[i] >> 4];
			hex[2 * i + 1] = digits[cipher[i] & 15];
		}
		hex[2 * length] = 0;
	}
	free(cipher);
	return hex;
}

char *des_Decrypt(const char *keyOne, const char *keyTwo, const char *input)
{
	long length = 0;
	unsigned char *cipher = input != NULL && strlen(input) > 0 ? OPENSSL_hexstr2buf(input, &length) : NULL;
	int plainLength = 0;
	unsigned char *plain;

	if (cipher == NULL)
		return copy("");
	plain = run_cipher(keyOne, keyTwo, cipher, (int) length, 0, &plainLength);
	OPENSSL_free(cipher);
	/* Text stops at its first NUL, so a plain text holding one can't be passed back whole. */
	return plain != NULL ? (char *) plain : copy("");
}
