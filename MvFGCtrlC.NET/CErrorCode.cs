/*
 * Holds the integer return codes of the native library; MV_FG_SUCCESS is zero, every error here is
 * negative, and the wrappers in this library test results only against MV_FG_SUCCESS.
 */
namespace MvFGCtrlC.NET
{
    public class CErrorCode
    {
        /// <summary>
        /// A result equal to this constant is the only success value the wrappers recognise.
        /// </summary>
        public const int MV_FG_SUCCESS = 0;
        /// <summary>
        /// General errors count up by one from MV_FG_ERR_ERROR, with six values skipped after
        /// INVALID_PARAMETER and six more after INVALID_VALUE, so the codes are not contiguous.
        /// </summary>
        public const int MV_FG_ERR_ERROR = -2145845247;
        public const int MV_FG_ERR_NOT_INITIALIZED = -2145845246;
        public const int MV_FG_ERR_NOT_IMPLEMENTED = -2145845245;
        public const int MV_FG_ERR_RESOURCE_IN_USE = -2145845244;
        public const int MV_FG_ERR_ACCESS_DENIED = -2145845243;
        public const int MV_FG_ERR_INVALID_HANDLE = -2145845242;
        public const int MV_FG_ERR_INVALID_ID = -2145845241;
        public const int MV_FG_ERR_NO_DATA = -2145845240;
        public const int MV_FG_ERR_INVALID_PARAMETER = -2145845239;
        public const int MV_FG_ERR_IO = -2145845232;
        public const int MV_FG_ERR_TIMEOUT = -2145845231;
        public const int MV_FG_ERR_ABORT = -2145845230;
        public const int MV_FG_ERR_INVALID_BUFFER = -2145845229;
        public const int MV_FG_ERR_NOT_AVAILABLE = -2145845228;
        public const int MV_FG_ERR_INVALID_ADDRESS = -2145845227;
        public const int MV_FG_ERR_BUFFER_TOO_SMALL = -2145845226;
        public const int MV_FG_ERR_INVALID_INDEX = -2145845225;
        public const int MV_FG_ERR_PARSING_CHUNK_DATA = -2145845224;
        public const int MV_FG_ERR_INVALID_VALUE = -2145845223;
        public const int MV_FG_ERR_RESOURCE_EXHAUSTED = -2145845216;
        public const int MV_FG_ERR_OUT_OF_MEMORY = -2145845215;
        public const int MV_FG_ERR_BUSY = -2145845214;
        public const int MV_FG_ERR_LOADLIBRARY = -2145845213;
        public const int MV_FG_ERR_CALLORDER = -2145845212;

        /// <summary>
        /// The GC group spans 256 codes, from -2145844992 up to MV_FG_ERR_GC_UNKNOW at -2145844737,
        /// which is 255 above it and one below the first IMG code.
        /// </summary>
        public const int MV_FG_ERR_GC_GENERIC = -2145844992;
        public const int MV_FG_ERR_GC_ARGUMENT = -2145844991;
        public const int MV_FG_ERR_GC_RANGE = -2145844990;
        public const int MV_FG_ERR_GC_PROPERTY = -2145844989;
        public const int MV_FG_ERR_GC_RUNTIME = -2145844988;
        public const int MV_FG_ERR_GC_LOGICAL = -2145844987;
        public const int MV_FG_ERR_GC_ACCESS = -2145844986;
        public const int MV_FG_ERR_GC_TIMEOUT = -2145844985;
        public const int MV_FG_ERR_GC_DYNAMICCAST = -2145844984;
        public const int MV_FG_ERR_GC_UNKNOW = -2145844737;

        /// <summary>
        /// The IMG group also spans 256 codes: MV_FG_ERR_IMG_UNKNOW at -2145844481 is -2145844736
        /// plus 255.
        /// </summary>
        public const int MV_FG_ERR_IMG_HANDLE = -2145844736;
        public const int MV_FG_ERR_IMG_SUPPORT = -2145844735;
        public const int MV_FG_ERR_IMG_PARAMETER = -2145844734;
        public const int MV_FG_ERR_IMG_OVERFLOW = -2145844733;
        public const int MV_FG_ERR_IMG_INITIALIZED = -2145844732;
        public const int MV_FG_ERR_IMG_RESOURCE = -2145844731;
        public const int MV_FG_ERR_IMG_ENCRYPT = -2145844730;
        public const int MV_FG_ERR_IMG_FORMAT = -2145844729;
        public const int MV_FG_ERR_IMG_SIZE = -2145844728;
        public const int MV_FG_ERR_IMG_STEP = -2145844727;
        /// <summary>
        /// Six values are skipped before DATA_NULL: -2145844727 is followed by -2145844720.
        /// </summary>
        public const int MV_FG_ERR_IMG_DATA_NULL = -2145844720;
        public const int MV_FG_ERR_IMG_ABILITY_ARG = -2145844719;
        public const int MV_FG_ERR_IMG_UNKNOW = -2145844481;
    }
}
