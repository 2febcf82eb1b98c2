/*
 * Replacement for the one Windows call that CamNaviCtrl makes, kernel32's RtlMoveMemory, so that
 * EvtImgData.GetImageBase copies frames on Linux too. It copies length bytes from src to dst.
 */
#include <stdint.h>
#include <string.h>

void RtlMoveMemory(void *dst, const void *src, int32_t length)
{
    if (length > 0) memcpy(dst, src, (size_t)length);
}
