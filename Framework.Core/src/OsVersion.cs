using System;
using System.Runtime.InteropServices;

namespace Framework.Core;

/// <summary>
/// The true OS version, Environment.OSVersion cannot be trusted unless the app is compiled with a manifest
/// </summary>
internal static class OsVersion
{
	/// <summary>
	/// The true major, minor, and build number, for the purpose of OS-Upgrade detection.
	/// </summary>
	public static (int Major, int Minor, int Build) Get()
	{
		// The Windows path below P/Invokes ntdll, which exists only on Windows.
		if ( !RuntimeInformation.IsOSPlatform( OSPlatform.Windows ) )
		{
			// RtlGetVersion is a Windows-only ntdll export; any other platform reports its own version.
			Version version = Environment.OSVersion.Version;
			// Version.Build is -1 when it was not set, so it is clamped to 0.
			return ( version.Major, version.Minor, Math.Max( 0, version.Build ) );
		}

		// RtlGetVersion reads the size field to decide which struct layout it fills, so it must be
		// set before the call.
		var versionInfo = new OSVERSIONINFOEX { OSVersionInfoSize = Marshal.SizeOf( typeof( OSVERSIONINFOEX ) ) };
		int errorCode = RtlGetVersion( ref versionInfo );
		// Zero is STATUS_SUCCESS; any other NTSTATUS value falls through to (-1, -1, -1).
		if ( errorCode == 0 )
			return ( versionInfo.MajorVersion, versionInfo.MinorVersion, versionInfo.BuildNumber );

		return ( -1, -1, -1 );
	}

	[DllImport( "ntdll.dll", EntryPoint = "RtlGetVersion", CharSet = CharSet.Unicode, SetLastError = true )]
	[System.Security.SecurityCritical]
	private static extern int RtlGetVersion( ref OSVERSIONINFOEX versionInfo );

#pragma warning disable CA1823, CS0169, CS0649
	/// <summary>
	/// The field order and the 128-char Unicode CSDVersion must match the native OSVERSIONINFOEXW,
	/// or Marshal.SizeOf and the values read back would be wrong.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
	private struct OSVERSIONINFOEX
	{
		internal int OSVersionInfoSize;
		internal int MajorVersion;
		internal int MinorVersion;
		internal int BuildNumber;
		internal int PlatformId;
		[MarshalAs( UnmanagedType.ByValTStr, SizeConst = 128 )]
		internal string CSDVersion;
		internal ushort ServicePackMajor;
		internal ushort ServicePackMinor;
		internal short SuiteMask;
		internal byte ProductType;
		internal byte Reserved;
	}
#pragma warning restore CA1823, CS0169, CS0649
}
