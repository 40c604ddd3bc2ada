/*
 * Declares what a hosted user control exposes: the wrapped Control with its layout, names and
 * state flags, plus subscription and value access keyed by list name, parameter name and an int
 * type.
 */
using System.Drawing;
using System.Windows.Forms;

using NetRpcLib;
using NetDataLib;

namespace NetClientLib
{
	public interface IGenericUserControl
	{
		Control OriginalControl { get; set; }

		DockStyle Dock { get; set; }

		AnchorStyles Anchor { get; set; }

		Size Size { get; set; }

		string Name { get; }

		string DisplayName { get; }

		bool Undocked { get; set; }

		bool Hidden { get; set; }

		bool Paused { get; set; }

		bool LinkboxDisconnected { get; set; }

		int AddSubscription(string aParameterListName);

		/// <summary>
		/// Local parameters take a ByteArrayIndexDelegate and come back as VariantData.
		/// </summary>
		VariantData[] AddLocalParameterToSubscription(string aParameterListName, string aParameterName, int aParameterType,
			ByteArrayIndexDelegate aByteArrayIndexDelegate);

		string GetParameterValue(string aParameterName, int aParameterType);

		int SetParameterValue(string aParameterName, int aParameterType, string aParameterValue);

		int ResendParameterValue(string aParameterName, int aParameterType);
	}
}
