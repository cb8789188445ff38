using System;
using System.Runtime.InteropServices;

namespace PridaNix.Transport.Streams
{
    /// <summary>
    /// A helper class for replacing huge intstruction block that just copied memory around to
    /// one line memcpy instead.
    /// </summary>
    internal static class MemoryHelper
    {
        #region --- Memory Helpers ---

        /// <summary>
        /// Copy memory using memcpy directly.
        /// </summary>
        [DllImport("msvcrt.dll", EntryPoint = "memcpy")]
        private static extern IntPtr memcpy(IntPtr dest, IntPtr src, int count);

        #endregion

        #region --- Structure MemCopy ---

        /// <summary>
        /// Copies a sub section of a structure array (equivalent of memcpy for c++).
        /// </summary>
        /// <typeparam name="I"> The source type. </typeparam>
        /// <typeparam name="J"> The destination type. </typeparam>
        /// <param name="source"> The source data to copy from. </param>
        /// <param name="destination"> The destination array to copy to. </param>
        /// <param name="index"> The starting index to copy from. </param>
        /// <param name="count"> The amount of elements to copy to. </param>
        public static void CopyStructArray<I, J>(I[] source, J[] destination, int index, int count)
            where I : struct
            where J : struct
        {
            // Get the size of the types, should refer to the same type.
            int stepSrc = Marshal.SizeOf(typeof(I));
            // Sizes are the unmanaged sizes from Marshal.SizeOf. Equal size is the only
            // compatibility test, and field layouts are not compared.
            int stepDst = Marshal.SizeOf(typeof(J));

            // Check that the types are compatible with each other.
            if (stepSrc != stepDst)
                throw new Exception(string.Format("Incompatible types {0} and {1}.", typeof(I).ToString(), typeof(J).ToString()));

            // Otherwise we good as long as our bounds checking is correct (ignore the .NET bounds checking as we want to 
            // catch all errors).
            if (index < 0) throw new IndexOutOfRangeException();
            // Bounds are counted in elements and the same index applies to both arrays. For
            // example, index 2 and count 3 need a length of at least 5 in each.
            if (source.Length < index + count) throw new IndexOutOfRangeException("Source array is too small");
            if (destination.Length < index + count) throw new IndexOutOfRangeException("Destination array is too small");

            // So we got pinned arrays.
            GCHandle srcRef = GCHandle.Alloc(source, GCHandleType.Pinned);
            // Pinning stops the GC from moving either array while memcpy works on raw addresses.
            // Both handles are released in the finally block.
            GCHandle dstRef = GCHandle.Alloc(destination, GCHandleType.Pinned);
            // The byte offset is the element index times the element size. For example, index 3 of
            // 8-byte elements starts at byte 24 in both arrays.
            int offset = index * stepSrc;
            try
            {
                // Addresses are built through Int64, so the arithmetic holds in 32-bit and 64-bit
                // processes. The copy itself depends on msvcrt.dll loading.
                memcpy(new IntPtr(dstRef.AddrOfPinnedObject().ToInt64() + offset), new IntPtr(srcRef.AddrOfPinnedObject().ToInt64() + offset), count * stepSrc);
            }
            finally
            {
                // Clean up.
                srcRef.Free();
                dstRef.Free();
            }
        }

        #endregion

        #region --- To Simple Array ---

        /// <summary>
        /// Transforms a value to bytes.
        /// </summary>
        /// <typeparam name="T">The generic type to transform.</typeparam>
        /// <param name="value">The value to transform.</param>
        public static byte[] GetBytes<T>(T value, ref int index) where T : struct
        {
            // Pinning needs a blittable T, and any other T throws when the handle is allocated.
            // The _InstanceWise methods marshal field by field instead.
            int n = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[n];
            // The value is boxed, and the bytes come from that pinned boxed copy.
            GCHandle h = GCHandle.Alloc(value, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(h.AddrOfPinnedObject(), bytes, 0, n);
            }
            finally
            {
                h.Free();
            }
            // Bytes go to offset 0 of a new array, while index only tracks the caller's running
            // total. For example, index 10 with an 8-byte T becomes 18.
            index += n;
            return bytes;
        }

        /// <summary>
        /// Transforms a value to bytes (on top level can use ref, generates better code but is slower than by value).
        /// </summary>
        /// <typeparam name="T">The type of data to convert.</typeparam>
        /// <param name="value">The value to convert.</param>
        /// <param name="index">The index offset for output.</param>
        public static byte[] GetBytes<T>(ref T value, ref int index) where T : struct
        {
            int n = Marshal.SizeOf(typeof(T));
            byte[] bytes = new byte[n];
            // The value is still boxed here, so ref saves only the argument copy. Nothing written
            // to the box reaches the caller's variable.
            GCHandle h = GCHandle.Alloc(value, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(h.AddrOfPinnedObject(), bytes, 0, n);
            }
            finally
            {
                h.Free();
            }
            index += n;
            return bytes;
        }

        /// <summary>
        /// Copies a value to a destination.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">The value to copy.</param>
        /// <param name="bytes">The destination data.</param>
        /// <param name="index">The offset index.</param>
        public static void GetBytes<T>(T value, byte[] bytes, ref int index) where T : struct
        {
            int n = Marshal.SizeOf(typeof(T));
            GCHandle h = GCHandle.Alloc(value, GCHandleType.Pinned);
            try
            {
                // bytes must have n free bytes from index. A short array makes Marshal.Copy throw,
                // and index is then left unchanged.
                Marshal.Copy(h.AddrOfPinnedObject(), bytes, index, n);
            }
            finally
            {
                h.Free();
            }
            index += n;
        }

        /// <summary>
        /// Copies a value to a destination.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">The value to copy.</param>
        /// <param name="bytes">The destination data.</param>
        /// <param name="index">The offset index.</param>
        public static void GetBytes<T>(ref T value, byte[] bytes, ref int index) where T : struct
        {
            int n = Marshal.SizeOf(typeof(T));
            GCHandle h = GCHandle.Alloc(value, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(h.AddrOfPinnedObject(), bytes, index, n);
            }
            finally
            {
                h.Free();
            }
            index += n;
        }

        /// <summary>
        /// Transforms a value to bytes.
        /// </summary>
        /// <typeparam name="T">The generic type to transform.</typeparam>
        /// <param name="array">The value to transform.</param>
        public static byte[] GetArrayBytes<T>(T[] array, ref int index) where T : struct
        {
            int stride = Marshal.SizeOf(typeof(T));
            // The block length is stride times element count. For example, 10 four-byte floats
            // give 40 bytes.
            int n = stride * array.Length;
            byte[] bytes = new byte[n];
            GCHandle h = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(h.AddrOfPinnedObject(), bytes, 0, n);
            }
            finally
            {
                h.Free();
            }
            index += n;
            return bytes;
        }

        /// <summary>
        /// Transforms a value to bytes.
        /// </summary>
        /// <typeparam name="T">The generic type to transform.</typeparam>
        /// <param name="array">The value to transform.</param>
        /// <param name="count">The amount of elements.</param>
        /// <param name="bytes">The destination.</param>
        public static void GetArrayBytes<T>(T[] array, int count, byte[] bytes, ref int index)
        {
            // Only the first count elements are copied, so count must not exceed array.Length. For
            // example, count 4 of an 8-byte T writes 32 bytes at index.
            int stride = Marshal.SizeOf(typeof(T));
            int n = stride * count;
            GCHandle h = GCHandle.Alloc(array, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(h.AddrOfPinnedObject(), bytes, index, n);
            }
            finally
            {
                h.Free();
            }
            index += n;
        }

        #endregion

        #region --- From Simple Structures ---

        /// <summary>
        /// Read in a structure from a byte array and increments the offset.
        /// </summary>
        /// <typeparam name="T"> The type to read. </typeparam>
        /// <param name="bytes"> The source array of bytes. </param>
        /// <param name="index"> The index where to start reading. </param>
        public static T FromBytes<T>(byte[] bytes, ref int index) where T : struct
        {
            // The result is read straight from the array address plus index. The caller must keep
            // index + n within bytes.
            int n = Marshal.SizeOf(typeof(T));
            T result = new T();
            GCHandle h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                // The offset is added to the pinned address as Int64, so large indices do not wrap
                // on 64-bit processes.
                result = (T)Marshal.PtrToStructure((IntPtr)(h.AddrOfPinnedObject().ToInt64() + index), typeof(T));
            }
            finally
            {
                h.Free();
            }
            index += n;
            return result;
        }

        /// <summary>
        /// Read in a structure from a byte array and increments the offset.
        /// </summary>
        /// <typeparam name="T"> The type to read. </typeparam>
        /// <param name="bytes"> The source array of bytes. </param>
        /// <param name="index"> The index where to start reading. </param>
        public static void FromBytes<T>(byte[] bytes, ref int index, ref T result) where T : struct
        {
            int n = Marshal.SizeOf(typeof(T));
            GCHandle h = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                result = (T)Marshal.PtrToStructure((IntPtr)(h.AddrOfPinnedObject().ToInt64() + index), typeof(T));
            }
            finally
            {
                h.Free();
            }
            index += n;
        }

        /// <summary>
        /// Read in a structure from a byte array.
        /// </summary>
        /// <typeparam name="T"> The type to read. </typeparam>
        /// <param name="bytes"> The source array of bytes. </param>
        /// <param name="count"> The amount of data to read. </param>
        public static T[] ArrayFromBytes<T>(byte[] bytes, int count) where T : struct
        {
            // Always reads from byte 0 and takes no index. bytes must hold at least size times
            // count bytes.
            int n = Marshal.SizeOf(typeof(T)) * count;
            T[] result = new T[count];
            GCHandle h = GCHandle.Alloc(result, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(bytes, 0, h.AddrOfPinnedObject(), n);
            }
            finally
            {
                h.Free();
            }
            return result;
        }

        /// <summary>
        /// Read in a range of data from a packet array and increments the offset.
        /// </summary>
        /// <typeparam name="T"> The type to read. </typeparam>
        /// <param name="bytes"> The source array of bytes. </param>
        /// <param name="index"> The index where to start reading. </param>
        /// <param name="count"> The amount of data to read. </param>
        /// <returns> An array of the data that was read. </returns>
        public static T[] ArrayFromBytes<T>(byte[] bytes, ref int index, int count) where T : struct
        {
            int n = Marshal.SizeOf(typeof(T));
            int length = n * count;
            T[] result = new T[count];
            GCHandle h = GCHandle.Alloc(result, GCHandleType.Pinned);
            try
            {
                Marshal.Copy(bytes, index, h.AddrOfPinnedObject(), length);
            }
            finally
            {
                h.Free();
            }
            // Index advances only after the copy succeeds, so a failed read leaves the caller's
            // position where it was.
            index += n * count;
            return result;
        }

        /// <summary>
        /// Read in a range of data from a packet array and increments the offset.
        /// </summary>
        /// <typeparam name="T"> The type to read. </typeparam>
        /// <param name="bytes"> The source array of bytes. </param>
        /// <param name="index"> The index where to start reading. </param>
        /// <param name="data"> The data array to copy to. </param>
        /// <param name="count"> The amount of data to read. </param>
        public static void ArrayFromBytes<T>(byte[] bytes, ref int index, T[] data, int count) where T : struct
        {
            // The destination is pinned before the size is computed, so the finally block always
            // has a handle to free.
            GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);
            try
            {
                // Figure out how much data we need to read.
                int n = Marshal.SizeOf(typeof(T));
                // Marshal.Copy writes through a raw pointer here, so data must hold at least count
                // elements.
                int length = n * count;

                // Copy block.
                Marshal.Copy(bytes, index, h.AddrOfPinnedObject(), length);

                // Update offset.
                index += n * count;
            }
            finally
            {
                h.Free();
            }
        }

        /// <summary>
        /// Read in a range of data from a packet array and increments the offset.
        /// </summary>
        /// <typeparam name="T"> The type to read. </typeparam>
        /// <param name="bytes"> The source array of bytes. </param>
        /// <param name="index"> The index where to start reading. </param>
        /// <param name="data"> The data array to copy to. </param>
        /// <param name="count"> The amount of data to read. </param>
        public static void ArrayFromBytes<T>(byte[] bytes, ref int index, T[] data, int count, IntPtr temp)
        {
            // No struct constraint is present, so T only has to be pinnable for the handle
            // allocation to succeed.
            GCHandle h = GCHandle.Alloc(data, GCHandleType.Pinned);

            try
            {
                // Figure out how much data we need to read.
                int n = Marshal.SizeOf(typeof(T));
                int length = n * count;

                // Copy block.
                Marshal.Copy(bytes, index, h.AddrOfPinnedObject(), length);

                // Update offset.
                index += n * count;
            }
            finally
            {
                h.Free();
            }
        }

        #endregion

        #region --- To Complex Structures ---

        /// <summary>
        /// Transforms a value to bytes.
        /// </summary>
        /// <typeparam name="T">The generic type to transform.</typeparam>
        /// <param name="value">The value to transform.</param>
        public static byte[] GetBytes_InstanceWise<T>(T value, ref int index) where T : struct
        {
            // Find the size of the data type.
            int n = Marshal.SizeOf(typeof(T));

            // Create a destination step and allocate a buffer.
            byte[] bytes = new byte[n];
            // StructureToPtr marshals field by field, so T may hold members that cannot be pinned
            // directly. The bytes follow the marshalled layout sized by Marshal.SizeOf. Passing
            // false is needed because the fresh buffer holds no earlier structure to release.
            IntPtr destination = Marshal.AllocHGlobal(n);

            // Write to the buffer.
            Marshal.StructureToPtr(value, destination, false);
            Marshal.Copy(destination, bytes, 0, n);

            // Free the handle.
            Marshal.FreeHGlobal(destination);

            // Updates the index.
            index += n;

            // Return the bytes.
            return bytes;
        }

        /// <summary>
        /// Copies a value to a destination.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="value">The value to copy.</param>
        /// <param name="bytes">The destination data.</param>
        /// <param name="index">The offset index.</param>
        public static void GetBytes_InstanceWise<T>(T value, byte[] bytes, ref int index) where T : struct
        {
            // Find the size of the data type.
            int n = Marshal.SizeOf(typeof(T));

            // Create a destination step and allocate a buffer.
            IntPtr destination = Marshal.AllocHGlobal(n);

            // Write to the buffer.
            Marshal.StructureToPtr(value, destination, false);
            // bytes must have room for n bytes from index.
            Marshal.Copy(destination, bytes, index, n);

            // Free the handle.
            Marshal.FreeHGlobal(destination);

            // Updates the index.
            index += n;
        }

        /// <summary>
        /// Transforms a value to bytes.
        /// </summary>
        /// <typeparam name="T">The generic type to transform.</typeparam>
        /// <param name="array">The value to transform.</param>
        public static byte[] GetArrayBytes_InstanceWise<T>(T[] array, ref int index) where T : struct
        {
            // Find length of block.
            int stride = Marshal.SizeOf(typeof(T));
            // One contiguous block holds every element. For example, 5 elements of 12 bytes need
            // 60 bytes.
            int length = stride * array.Length;

            // New array and destination step.
            byte[] bytes = new byte[length];
            IntPtr destination = Marshal.AllocHGlobal(length);
            try
            {
                // The address is tracked as Int64 so that stepping works on both 32-bit and 64-bit
                // processes.
                long adr = destination.ToInt64();

                IntPtr d = new IntPtr(adr);

                // For each element in the data array..
                foreach (T element in array)
                {
                    // Write to the destination, block by block.
                    Marshal.StructureToPtr(element, d, false);
                    // Elements are packed back to back at the stride. For example, element 2 of a
                    // 12-byte type starts at the base plus 24.
                    adr += stride;
                    d = new IntPtr(adr);
                }

                // Copy the data across.
                Marshal.Copy(destination, bytes, 0, length);
            }
            finally
            {
                // Free, also when a write throws.
                Marshal.FreeHGlobal(destination);
            }

            // Update the index.
            index += length;

            // Return the bytes.
            return bytes;
        }

        /// <summary>
        /// Transforms a value to bytes.
        /// </summary>
        /// <typeparam name="T">The generic type to transform.</typeparam>
        /// <param name="array">The value to transform.</param>
        /// <param name="count">The amount of elements.</param>
        /// <param name="bytes">The destination.</param>
        public static void GetArrayBytes_InstanceWise<T>(T[] array, int count, byte[] bytes, ref int index)
        {
            // Find length of block.
            int stride = Marshal.SizeOf(typeof(T));
            // Only count elements are marshalled, so array must hold at least count and bytes
            // needs length free bytes from index.
            int length = stride * count;

            // New array and destination step.
            IntPtr destination = Marshal.AllocHGlobal(length);

            long adr = destination.ToInt64();
            IntPtr d = new IntPtr(adr);

            // For each element in the data array..
            for (int i = 0; i < count; i++)
            {
                // Write to the destination, block by block.
                Marshal.StructureToPtr(array[i], d, false);
                adr += stride;
                d = new IntPtr(adr);
            }

            // Copy the data across and free.
            Marshal.Copy(destination, bytes, index, length);
            Marshal.FreeHGlobal(destination);

            // Update the index.
            index += length;
        }

        /// <summary>
        /// Read in a structure from a byte array and increments the offset.
        /// </summary>
        /// <typeparam name="T"> The type to read. </typeparam>
        /// <param name="array"> The source array of bytes. </param>
        /// <param name="index"> The index where to start reading. </param>
        public static T FromBytes_InstanceWise<T>(byte[] array, ref int index) where T : struct
        {
            // Find block size (assume I want to read the type sized block).
            int length = Marshal.SizeOf(typeof(T));

            // Create a destination handle.
            IntPtr destination = Marshal.AllocHGlobal(length);
            // Declared outside the try so that index advances only once the conversion has
            // succeeded.
            T result;
            try
            {
                // Copy the block from the packet into the destination.
                Marshal.Copy(array, index, destination, length);

                // Convert the destination to a new object.
                result = (T)Marshal.PtrToStructure(destination, typeof(T));
            }
            finally
            {
                // Free, also when a short packet throws.
                Marshal.FreeHGlobal(destination);
            }

            // Update the index.
            index += length;

            // Return the result.
            return result;
        }

        /// <summary>
        /// Read in a structure from a byte array.
        /// </summary>
        /// <typeparam name="T"> The type to read. </typeparam>
        /// <param name="bytes"> The source array of bytes. </param>
        /// <param name="count"> The amount of data to read. </param>
        public static T[] ArrayFromBytes_InstanceWise<T>(byte[] bytes, int count) where T : struct
        {
            // Find the stride (step between subsequent array elements).
            int step = Marshal.SizeOf(typeof(T));
            // Reads start at byte 0 of bytes. For example, count 4 of an 8-byte T needs 32 bytes.
            int length = step * count;

            // Create a destination handle.
            IntPtr pDestination = Marshal.AllocHGlobal(length);
            try
            {
                // The read pointer starts at the block base and moves one stride per element.
                long adr = pDestination.ToInt64();
                IntPtr pDst = new IntPtr(adr);

                // Copy the data into the destination block.
                Marshal.Copy(bytes, 0, pDestination, length);

                // Convert the destination to a new object.
                T[] result = new T[count];

                // For each element in the count.
                for (int i = 0; i < count; i++)
                {
                    // Read in the data and update the source address.
                    result[i] = (T)Marshal.PtrToStructure(pDst, typeof(T));
                    adr += step;
                    pDst = new IntPtr(adr);
                }

                // Return result.
                return result;
            }
            finally
            {
                // Free the destination, also when a short array throws.
                Marshal.FreeHGlobal(pDestination);
            }
        }

        /// <summary>
        /// Read in a range of data from a packet array and increments the offset.
        /// </summary>
        /// <typeparam name="T"> The type to read. </typeparam>
        /// <param name="bytes"> The source array of bytes. </param>
        /// <param name="index"> The index where to start reading. </param>
        /// <param name="count"> The amount of data to read. </param>
        /// <returns> An array of the data that was read. </returns>
        public static T[] ArrayFromBytes_InstanceWise<T>(byte[] bytes, ref int index, int count) where T : struct
        {
            // Find the stride (step between subsequent array elements).
            int step = Marshal.SizeOf(typeof(T));
            int length = step * count;

            // Create a destination handle.
            IntPtr pDestination = Marshal.AllocHGlobal(length);
            // Declared outside the try so that index advances only after every element has been
            // read.
            T[] result;
            try
            {
                long adr = pDestination.ToInt64();
                IntPtr pDst = new IntPtr(adr);

                // Copy the data into the destination block.
                Marshal.Copy(bytes, index, pDestination, length);

                // Convert the destination to a new object.
                result = new T[count];

                // For each element in the count.
                for (int i = 0; i < count; i++)
                {
                    // Read in the data and update the source address.
                    result[i] = (T)Marshal.PtrToStructure(pDst, typeof(T));
                    adr += step;
                    pDst = new IntPtr(adr);
                }
            }
            finally
            {
                // Free the destination, also when a short packet throws.
                Marshal.FreeHGlobal(pDestination);
            }

            // Update the index.
            index += step * count;

            // Return result.
            return result;
        }

        /// <summary>
        /// Read in a range of data from a packet array and increments the offset.
        /// </summary>
        /// <typeparam name="T"> The type to read. </typeparam>
        /// <param name="bytes"> The source array of bytes. </param>
        /// <param name="index"> The index where to start reading. </param>
        /// <param name="data"> The data array to copy to. </param>
        /// <param name="count"> The amount of data to read. </param>
        public static void ArrayFromBytes_InstanceWise<T>(byte[] bytes, ref int index, T[] data, int count) where T : struct
        {
            // Find the stride (step between subsequent array elements).
            int step = Marshal.SizeOf(typeof(T));
            // data must hold at least count elements. If it is shorter, it is partly filled before
            // the throw, and index stays unchanged.
            int length = step * count;

            // Create a destination handle.
            IntPtr pDestination = Marshal.AllocHGlobal(length);
            try
            {
                long adr = pDestination.ToInt64();
                IntPtr pDst = new IntPtr(adr);

                // Copy the data into the destination block.
                Marshal.Copy(bytes, index, pDestination, length);

                // For each element in the count.
                for (int i = 0; i < count; i++)
                {
                    // Read in the data and update the source address.
                    data[i] = (T)Marshal.PtrToStructure(pDst, typeof(T));
                    adr += step;
                    pDst = new IntPtr(adr);
                }
            }
            finally
            {
                // Free the destination, also when a short packet throws.
                Marshal.FreeHGlobal(pDestination);
            }

            // Update the index.
            index += step * count;
        }

        /// <summary>
        /// Read in a range of data from a packet array and increments the offset.
        /// </summary>
        /// <typeparam name="T"> The type to read. </typeparam>
        /// <param name="bytes"> The source array of bytes. </param>
        /// <param name="index"> The index where to start reading. </param>
        /// <param name="data"> The data array to copy to. </param>
        /// <param name="count"> The amount of data to read. </param>
        public static void ArrayFromBytes_InstanceWise<T>(byte[] bytes, ref int index, T[] data, int count, IntPtr temp)
        {
            // Find the stride (step between subsequent array elements).
            int step = Marshal.SizeOf(typeof(T));
            // temp is owned by the caller and must hold at least step times count bytes. It is
            // never freed here, so one scratch block can serve repeated reads.
            int length = step * count;

            // Create a destination handle.
            long adr = temp.ToInt64();
            // The same pointer is used for the bulk copy and as the start of the per-element
            // reads.
            IntPtr pDst = new IntPtr(adr);

            // Copy the data into the destination block.
            Marshal.Copy(bytes, index, temp, length);

            // For each element in the count.
            for (int i = 0; i < count; i++)
            {
                // Read in the data and update the source address.
                data[i] = (T)Marshal.PtrToStructure(pDst, typeof(T));
                adr += step;
                pDst = new IntPtr(adr);
            }

            // Update the index.
            index += step * count;
        }

        #endregion
    }
}
