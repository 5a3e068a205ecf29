/* Stand-in for the frame-grabber SDK's native library (MVFGControl.dll / libMVFGControl.so):
 * the struct layouts of MvFGCtrlC.NET/CStructDefine.cs, byte for byte, and what the
 * stand-in's sources share. A simulated machine, not a driver. */
#ifndef MVFGCONTROL_STANDIN_H
#define MVFGCONTROL_STANDIN_H

#include <stdint.h>

/* Error codes of CErrorCode.cs */
#define MV_FG_SUCCESS                 0
#define MV_FG_ERR_ERROR               ((int)0x80190001)
#define MV_FG_ERR_NOT_INITIALIZED     ((int)0x80190002)
#define MV_FG_ERR_NOT_IMPLEMENTED     ((int)0x80190003)
#define MV_FG_ERR_RESOURCE_IN_USE     ((int)0x80190004)
#define MV_FG_ERR_ACCESS_DENIED       ((int)0x80190005)
#define MV_FG_ERR_INVALID_HANDLE      ((int)0x80190006)
#define MV_FG_ERR_INVALID_ID          ((int)0x80190007)
#define MV_FG_ERR_NO_DATA             ((int)0x80190008)
#define MV_FG_ERR_INVALID_PARAMETER   ((int)0x80190009)
#define MV_FG_ERR_IO                  ((int)0x80190010)
#define MV_FG_ERR_TIMEOUT             ((int)0x80190011)
#define MV_FG_ERR_ABORT               ((int)0x80190012)
#define MV_FG_ERR_INVALID_BUFFER      ((int)0x80190013)
#define MV_FG_ERR_NOT_AVAILABLE       ((int)0x80190014)
#define MV_FG_ERR_INVALID_ADDRESS     ((int)0x80190015)
#define MV_FG_ERR_BUFFER_TOO_SMALL    ((int)0x80190016)
#define MV_FG_ERR_INVALID_INDEX       ((int)0x80190017)
#define MV_FG_ERR_INVALID_VALUE       ((int)0x80190019)
#define MV_FG_ERR_RESOURCE_EXHAUSTED  ((int)0x80190020)
#define MV_FG_ERR_OUT_OF_MEMORY       ((int)0x80190021)
#define MV_FG_ERR_BUSY                ((int)0x80190022)
#define MV_FG_ERR_CALLORDER           ((int)0x80190024)
#define MV_FG_ERR_IMG_HANDLE          ((int)0x80190200)
#define MV_FG_ERR_IMG_SUPPORT         ((int)0x80190201)
#define MV_FG_ERR_IMG_PARAMETER       ((int)0x80190202)
#define MV_FG_ERR_IMG_FORMAT          ((int)0x80190207)
#define MV_FG_ERR_IMG_SIZE            ((int)0x80190208)
#define MV_FG_ERR_IMG_DATA_NULL       ((int)0x80190210)

/* Interface and device types of CParamDefine.cs */
#define MV_FG_GEV_INTERFACE        1
#define MV_FG_U3V_INTERFACE        2
#define MV_FG_CAMERALINK_INTERFACE 4
#define MV_FG_CXP_INTERFACE        8
#define MV_FG_XoF_INTERFACE        16
#define MV_FG_GEV_DEVICE        1
#define MV_FG_U3V_DEVICE        2
#define MV_FG_CAMERALINK_DEVICE 3
#define MV_FG_CXP_DEVICE        4
#define MV_FG_XoF_DEVICE        5

/* GigE Vision (PFNC) pixel types */
#define PIX_MONO8      0x01080001u
#define PIX_BAYERGR8   0x01080008u
#define PIX_BAYERRG8   0x01080009u
#define PIX_BAYERGB8   0x0108000Au
#define PIX_BAYERBG8   0x0108000Bu
#define PIX_RGB8       0x02180014u
#define PIX_BGR8       0x02180015u
/* The stand-in's own HB type: the decoded type with its top bit set. An HB frame is a 16-byte
 * header of uint32 magic "HBS1", width, height and decoded pixel type, then the pixels. */
#define PIX_HB_FLAG    0x80000000u
#define HB_MAGIC       0x31534248u
#define HB_HEADER      16u

typedef struct {
    uint32_t nTLayerType;
    char chInterfaceID[64];
    char chDisplayName[64];
    char chSerialNumber[64];
} MV_FG_INTERFACE_INFO;

typedef struct {
    uint32_t nDevType;
    char chUserDefinedName[64];
    char chModelName[64];
    char chSerialNumber[64];
    char chDeviceID[64];
} MV_FG_DEVICE_INFO;

typedef struct {
    void *pBuffer;
    uint32_t nSize;
    uint32_t nFilledSize;
    uint32_t nWidth;
    uint32_t nHeight;
    uint32_t enPixelType;
    uint32_t nNumChunks;
    uint64_t nFrameID;
    uint64_t nDevTimeStamp;
    void *pPrivate;
} MV_FG_BUFFER_INFO;

typedef struct {
    unsigned char *pChunkData;
    uint32_t nChunkID;
    uint32_t nChunkLen;
} MV_FG_CHUNK_DATA_INFO;

typedef enum {
    MV_FG_GrabStrategy_OneByOne = 0,
    MV_FG_GrabStrategy_LatestImagesOnly = 1,
    MV_FG_GrabStrategy_LatestImages = 2,
    MV_FG_GrabStrategy_UpcomingImage = 3
} MV_FG_GRAB_STRATEGY;

typedef enum {
    MV_FG_BUFFER_QUEUE_INPUT_TO_OUTPUT = 0,
    MV_FG_BUFFER_QUEUE_OUTPUT_DISCARD = 1,
    MV_FG_BUFFER_QUEUE_ALL_TO_INPUT = 2,
    MV_FG_BUFFER_QUEUE_UNQUEUED_TO_INPUT = 3,
    MV_FG_BUFFER_QUEUE_ALL_DISCARD = 4
} MV_FG_BUFFER_QUEUE_TYPE;

typedef struct {
    uint32_t nWidth;
    uint32_t nHeight;
    uint32_t enPixelType;
    unsigned char *pImageBuf;
    uint32_t nImageBufLen;
} MV_FG_INPUT_IMAGE_INFO;

typedef struct {
    uint32_t nWidth;
    uint32_t nHeight;
    uint32_t enPixelType;
    unsigned char *pImageBuf;
    uint32_t nImageBufSize;
    uint32_t nImageBufLen;
} MV_FG_OUTPUT_IMAGE_INFO;

/* MV_FG_RECONSTRUCT_MODE: the value is the count of images, 2 to 8 */
typedef struct {
    MV_FG_INPUT_IMAGE_INFO stInputImageInfo;
    MV_FG_OUTPUT_IMAGE_INFO stOutputImageInfo[8];
    int enReconstructMode;
    uint32_t nReserved[4];
} MV_FG_RECONSTRUCT_INFO;

typedef struct {
    float fTop, fBottom, fLeft, fRight;
    float fR, fG, fB, fAlpha;
    uint32_t nLineWidth;
} MVFG_RECT_INFO;

typedef struct {
    float fCenterX, fCenterY, fRadiusX, fRadiusY;
    float fR, fG, fB, fAlpha;
    uint32_t nLineWidth;
} MVFG_CIRCLE_INFO;

typedef struct {
    float fStartX, fStartY, fEndX, fEndY;
    float fR, fG, fB, fAlpha;
    uint32_t nLineWidth;
} MVFG_LINES_INFO;

typedef struct {
    MV_FG_INPUT_IMAGE_INFO stInputImageInfo;
    unsigned char *pBmpBuf;
    uint32_t nBmpBufSize;
    uint32_t nBmpBufLen;
} MV_FG_SAVE_BITMAP_INFO;

typedef struct {
    MV_FG_INPUT_IMAGE_INFO stInputImageInfo;
    unsigned char *pJpgBuf;
    uint32_t nJpgBufSize;
    uint32_t nJpgBufLen;
    uint32_t nJpgQuality;
} MV_FG_SAVE_JPEG_INFO;

typedef struct {
    MV_FG_INPUT_IMAGE_INFO stInputImageInfo;
    char pcImagePath[256];
} MV_FG_SAVE_TIFF_TO_FILE_INFO, MV_FG_SAVE_PNG_TO_FILE_INFO;

/* stOutputImageInfo.enPixelType is the pixel type to convert to */
typedef struct {
    MV_FG_INPUT_IMAGE_INFO stInputImageInfo;
    MV_FG_OUTPUT_IMAGE_INFO stOutputImageInfo;
} MV_FG_CONVERT_PIXEL_INFO;

typedef struct {
    unsigned char *pSrcBuf;
    uint32_t nSrcLen;
    uint32_t nWidth;
    uint32_t nHeight;
    uint32_t enDstPixelType;
    unsigned char *pDstBuf;
    uint32_t nDstBufSize;
    uint32_t nDstBufLen;
} MV_FG_HB_DECODE_PARAM, MV_FG_DECODE_JPEG_PARAM;

typedef struct {
    char EventName[128];
    uint32_t nEventID;
    uint64_t nTimestamp;
    void *pEventData;
    uint32_t nEventDataSize;
} MV_FG_EVENT_INFO;

#define MV_FG_EXCEPTION_DEV_DISCONNECT 1

/* Shared between fg_system.c and fg_image.c: nonzero while h is an open card, camera or stream */
int fg_is_open_port(void *h);

#endif
