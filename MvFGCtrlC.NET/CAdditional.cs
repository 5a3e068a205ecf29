/*
 * Turns a byte array into a boxed struct of the given type by copying it through a temporary block
 * of unmanaged memory, which is freed before returning.
 */
using System;
using System.Runtime.InteropServices;

namespace MvFGCtrlC.NET
{
    public class CAdditional
    {
        public static object ByteToStruct(byte[] bytes, Type type)
        {
            int size = Marshal.SizeOf(type);
            // An array shorter than the marshaled size yields null; a longer one is read only up
            // to size bytes.
            if (size > bytes.Length)
            {
                return null;
            }
            //分配结构体大小的内存空间
            IntPtr structPtr = Marshal.AllocHGlobal(size);
            //将byte数组拷到分配好的内存空间
            Marshal.Copy(bytes, 0, structPtr, size);
            //将内存空间转换为目标结构体
            object obj = Marshal.PtrToStructure(structPtr, type);
            //释放内存空间
            Marshal.FreeHGlobal(structPtr);
            return obj;
        }
    }
}
