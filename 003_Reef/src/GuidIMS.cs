/*
 * Converts between .NET Guids and the byte order used on the wire to the monitor, where all
 * sixteen bytes follow the Guid's text order. Both directions pass through SwapBytes, which
 * reverses the first 4-byte group and the two 2-byte groups. Because it is its own inverse,
 * FromNetworkBytes(g.ToNetworkBytes()) returns g.
 */
using System;

/// <summary>
/// Some helper methods in support of communication with the Instructor Monitoring
/// System (IMS) which is a C++ application using the Reef Network
/// Protocol (RNP) to communicate with clients.
/// </summary>
public static class GuidIMS {

    /**
     * Takes a guid as an array of bytes and shuffles the elements in that
     * array.
     * 
     * @param array to convert.
     * @return the array.
     */
    static byte[] SwapBytes(byte[] array) {

        // Guid.ToByteArray stores those three groups low byte first. For example,
        // 00112233-4455-6677-... yields 33 22 11 00 55 44 77 66, which this turns into 00 11 22 33
        // 44 55 66 77. The input needs at least sixteen bytes.
        if (BitConverter.IsLittleEndian) {

            byte[] result = new byte[16];
            result[0] = array[3];
            result[1] = array[2];
            result[2] = array[1];
            result[3] = array[0];
            result[4] = array[5];
            result[5] = array[4];
            result[6] = array[7];
            result[7] = array[6];
            result[8] = array[8];
            result[9] = array[9];
            result[10] = array[10];
            result[11] = array[11];
            result[12] = array[12];
            result[13] = array[13];
            result[14] = array[14];
            result[15] = array[15];
            return result;

        }
        else {
            // On big-endian hosts the same array instance is returned, not a copy.
            return array;
        }
    }

	/**
	 * Converts an array of bytes arranged as network bytes,
	 * and converts it to a .NET Guid object.
	 *
	 * @param bytes to convert.
	 * @return the new Guid.
	 */
	public static Guid FromNetworkBytes(byte[] bytes)
    {
        var guidBytes = SwapBytes(bytes);
        return new Guid(guidBytes);
	}
	
	/**
	 * Extracts the raw bytes from a Guid.
	 * Converts it to a .NET byte[] object.
	 *
	 * @param guid to convert.
	 * @return the array of bytes.
	 */
	public static byte[] ToNetworkBytes(this Guid guid)
    {
        byte[] bytes = guid.ToByteArray();
        return SwapBytes(bytes);
	}

}
