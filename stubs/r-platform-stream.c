/*
 * Stand-in for r-platform-stream.dll, the vendor's native Windows platform library, which can't be had here.
 * No vendor work: the resampler copies its source file, speech to text returns, no QR code is found,
 * and the blur hands back the input image.
 */
#include <stdio.h>
#include <string.h>

void fn_Nls_Speex_Resampler(const char *srcFileName, const char *dstFileName, const char *comUUID, const char *paSTR)
{
    FILE *src = fopen(srcFileName, "rb");
    FILE *dst = src != NULL ? fopen(dstFileName, "wb") : NULL;
    char buf[8192];
    size_t n;
    while (dst != NULL && (n = fread(buf, 1, sizeof buf, src)) > 0)
    {
        fwrite(buf, 1, n, dst);
    }
    if (dst != NULL)
    {
        fclose(dst);
    }
    if (src != NULL)
    {
        fclose(src);
    }
}

void fn_Nls_Sound2Text_aliyun(const char *pcmFileName, const char *comUUID, const char *paSTR)
{
}

void fn_Nls_Sound2Text_xunfei_iat(const char *comUUID, const char *paSTR, const char *appid, const char *pcmFileName)
{
}

int fn_ReadQrCode(const char *fileName, char *qrCode, int qrCodeSTRMaxLen, int *qrCodeCount)
{
    if (qrCodeSTRMaxLen > 0)
    {
        qrCode[0] = '\0';
    }
    *qrCodeCount = 0;
    return 0;
}

void *fn_GaussianBlur(unsigned char *img_out, int *imgLen_out, const unsigned char *img, int imgLen,
    int width, int height, int channels, int radius)
{
    memcpy(img_out, img, imgLen);
    *imgLen_out = imgLen;
    return img_out;
}
