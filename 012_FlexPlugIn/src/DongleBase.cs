/*
 * Connects to a hardware key through the static Superpro wrappers and reads or overwrites single
 * memory cells. initializeDongle must run first: it formats the shared Superpro.packet,
 * initializes it, then parses a hex developer code and looks for the first matching unit, stopping
 * at the first step that fails. The read and write helpers pass that same packet afterwards. Each
 * helper treats a native status of 0 as success.
 */
using System;


namespace FlexPlugIn
{
    public class DongleBase
    {
private const ushort COMMANDREC_ACTUALCOMMAND = 0;
private const ushort COMMANDREC_CELLADDRESS = 1;
private const ushort COMMANDREC_CELLVALUE = 2;
private const ushort COMMANDREC_ACCESSCODE = 3;        //Transaction IDs


private const short NUMBER_OF_COMMANDS = 13;
private const ushort SAFE_GLOBALBLOCK_LENGTH = 5000;
private const ushort UPDATE_STR_LENGTH = 300;
/// <summary>
/// Limits the developer code to four hex digits, so its parsed value always fits a ushort.
/// </summary>
private const ushort VALIDDATA_LENGTH = 4;
private const ushort CELLADDRESS_LENGTH = 2;
private const ushort MINIMUM_QUERYDATA_LENGTH = 8;
private const ushort MIN_ACCESSCODE_RANGE = 0;
private const ushort MAX_ACCESSCODE_RANGE = 3;
private const string OVERWRITE_ACCESS_CODE = "0";
private const short nREAD_CELL = 1;
private const short nWRITE_CELL = 2;
private const short nCHECK_ALGO_STATUS = 6;
private const short nCHECK_COUNTER_STATUS = 7;
private const short nACTIVATE_ALGO_PART1 = 8;
private const short nACTIVATE_ALGO_PART2 = 9;
private const short nDECREMENT_CELL = 10;
private const short nACTIVATE_TRUSTED_PRODUCT = 11;
private const short nRESET_OR_ADD_DIST_COUNTER = 12;
private const short nINCREMENT_COUNTER = 13;
private const short nBIT_MASK_AND = 14;
private const short nBIT_MASK_OR = 15;
private const short nDECREMENT_COUNTER_TO_ZERO = 16;
private const short nACTIVATE_DISTRIBUTED_PRODUCT = 17;



/// <summary>
/// Hex developer code handed to initializeDongle by the dongle plugin's constructor.
/// </summary>
public const string DEVCODE = "1A13";



        public DongleBase()
        {
            
        }

        
        /// <summary>
        /// Returns false at the first failed step and skips the later ones; true only when all
        /// three succeed.
        /// </summary>
        public static bool initializeDongle(string devCode)
        {
            if(!initializeAPIPacket())	//Initialize the API packet
                return false;

            if(!initializeKey())	//Initialize the key
                return false;

            if(!findFirstKey(devCode))  // Find Keys by DevCode
                return false;

            return true;
        }

/// <summary>
/// Returns 1 for an empty string, 2 when it is longer than length, 3 when readHexData rejects it,
/// else 0 with OutData set. Example: "ff" with length 4 gives 0 and OutData 255; "12345" with
/// length 4 gives 2.
/// </summary>
private static int isValidData(string thisString, ushort length, ref ushort OutData)
{
    int hexCheck;
    int nRetVal;

    if(thisString.Length <= 0)
        nRetVal = 1;
    else if(thisString.Length > length)
        nRetVal = 2;
    else
    {
        hexCheck = readHexData(thisString, ref OutData);
        if(hexCheck == -1)
            nRetVal = 3;
        else
            nRetVal = 0;
    }

    return (nRetVal);
}

private static int readHexData(string thisString, ref ushort OutData)
{
    int unaryOutput = 0;
    char[] temp = new char[1];
    
    // check that value (string) is in hex code
    for(int i = 0; i < thisString.Length; i++)
    {
        temp = thisString.ToCharArray(i, 1);
        // Accepts 0-9, A-F and a-f; any other character, including a sign or the x of a 0x prefix,
        // returns -1 before conversion.
        if((temp[0] < '0') || (temp[0] > '9'))
            if((temp[0] < 'A') || ((temp[0] > 'F') && (temp[0] < 'a')) || (temp[0] > 'f'))
                return (-1);
    }

    // convert string to ushort
    try
    {
        // Values above FFFF, such as "10000", make Convert.ToUInt16 throw, which the catch turns
        // into -1; OutData is assigned only on success.
        OutData = Convert.ToUInt16(thisString, 16);
    }
    catch
    {
        return (-1);
    }
    return (unaryOutput);
}

private static bool initializeAPIPacket()
{
    uint sizeOfPacket = 0;
    try
    {
        // The native status is widened to uint; any nonzero value, or any exception such as a
        // failure to load the library, yields false.
        sizeOfPacket = Superpro.RNBOsproFormatPacket(Superpro.packet, Superpro.SPRO_APIPACKET_SIZE);
        if(sizeOfPacket != 0)
            return false;
        else
            return true;
        
    }
    catch
    {
        return false;
    }
}       // initializeAPIPacket

/// <summary>
/// On status 0 returns the cell as lowercase hex without leading zeros, for example 0x00AB as "ab",
/// while data keeps the raw value; any other status returns null.
/// </summary>
public static string readKeyValueAtAddress(ushort address, ref ushort data)
{
    ushort command;
    string tempStr = "";

    // read the key for the defined register
    command = Superpro.RNBOsproRead(Superpro.packet, address, ref data);
    if(command == 0)
    {
        try
        {
            tempStr = Convert.ToString(data, 16);               // engineering notation all output values in hex
            return tempStr;
        }
        catch
        {
            return null;
        }
    }
    else
    {
        return null;
    }
}

public static bool writeKeyValueAtAddress(ushort address, ushort data)
{
    ushort status;
    ushort writePassWord = 0x0000;
    ushort overWritePW1 = 0x0000;
    ushort overWritePW2 = 0x0000;
    // Returns true only for status 0; the access code argument is 0.
    status = Superpro.RNBOsproOverwrite(Superpro.packet, writePassWord, overWritePW1, overWritePW2, address, data, (byte)0);
    if (status == 0)
        return true;
    else
        return false;
}   // writeKeyValueAtAddress

private static bool initializeKey()
{
    ushort err;

    // Unlike initializeAPIPacket, exceptions from this call are not caught and reach the caller.
    err = Superpro.RNBOsproInitialize(Superpro.packet);
    if(err == 0)
        return true;
    else
        return false;
}

private static bool findFirstKey(string devcode)
{
    int isValid;
    ushort ret;
    string text;
    ushort convertedData = 0;

    text = devcode;
    // Trimming first means surrounding spaces do not count toward the four-digit limit; any
    // nonzero result from isValidData returns false.
    isValid = isValidData(text.Trim(), VALIDDATA_LENGTH, ref convertedData);
    switch(isValid)
    {
        case 1:			//No value entered
            return false;
        case 2:
            return false;
        case 3:
            return false;
        default:		//Value was valid
            break;
    }

    // Searches with the parsed value; only status 0 counts as a unit found.
    ret = Superpro.RNBOsproFindFirstUnit(Superpro.packet, convertedData);
    if(ret == 0)
        return true;
    else
        return false;
}



	}

	/// <summary>
	/// Values are distinct powers of two, so they can be combined with bitwise OR into one flag
	/// word; the same holds for PROTOCOL_FLAG.
	/// </summary>
	public enum ENUM_SERVER_FLAG
	{
		NSPRO_RET_ON_FIRST = 0x0001,
		NSPRO_GET_ALL_SERVERS = 0x0002,
		NSPRO_RET_ON_FIRST_AVAILABLE = 0x0004
	} 
	public enum PROTOCOL_FLAG
	{
		NSPRO_TCP_PROTOCOL = 0x0001,
		NSPRO_IPX_PROTOCOL = 0x0002,
		NSPRO_NETBEUI_PROTOCOL = 0x0004,
		NSPRO_SAP_PROTOCOL = 0x0008
	}
}
