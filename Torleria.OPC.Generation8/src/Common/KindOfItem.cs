/*
 * Defines three kinds of entry: unknown, single item, or group.
 */
namespace Torleria.OPC.Generation8.Common
{
	/// <summary>
	/// UNKNOWN comes first, so a default-initialized value is UNKNOWN.
	/// </summary>
	public enum KindOfItem {UNKNOWN, ITEM, GROUP}
}
