/*
 * Declares Win32 interop layouts, packed to one byte, for a locally unique identifier and a token
 * privileges record, along with the RestartOptions values.
 */
using System;
using System.Runtime.InteropServices;


namespace Org.Mentalis.Utilities
{
	
	[StructLayout(LayoutKind.Sequential, Pack=1)]
	internal struct LUID
	{
		public Int32 LowPart;
		public Int32 HighPart;
	}

	[StructLayout(LayoutKind.Sequential, Pack=1)]
	internal struct LUID_AND_ATTRIBUTES
	{
		public LUID pLuid;
		public Int32 Attributes;
	}
	
	public enum RestartOptions
	{
		LogOff					= 0,
		PowerOff				= 8,
		Reboot					= 2,
		ShutDown				= 1,
		Suspend					= -1,
		Hibernate				= -2,
	}

	[StructLayout(LayoutKind.Sequential, Pack=1)]
	internal struct TOKEN_PRIVILEGES
	{
		public Int32 PrivilegeCount;
		/// <summary>
		/// Only a single LUID_AND_ATTRIBUTES entry is declared inline, so this layout can carry one
		/// privilege.
		/// </summary>
		public LUID_AND_ATTRIBUTES Privileges;
	}
}
