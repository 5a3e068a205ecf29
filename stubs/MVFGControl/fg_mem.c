/* Stand-in for the frame-grabber SDK's memory library (MVMemAlloc.dll / libMVMemAlloc.so). */
#include <stdlib.h>
#include <stdint.h>

void *MV_MEM_Alloc(uint32_t nSize, uint32_t nAlign)
{
    void *p = NULL;
    if (nAlign < sizeof(void *) || (nAlign & (nAlign - 1)) != 0)
        nAlign = sizeof(void *);
    return posix_memalign(&p, nAlign, nSize ? nSize : 1) == 0 ? p : NULL;
}

void MV_MEM_Free(void *pBuffer)
{
    free(pBuffer);
}
