using System;
using System.Text;

namespace SolvoFen
{
	/// <summary>
	/// Version stuff to make version comparing more simple.
	/// </summary>
	public class Version
	{
		#region Version comparing methods
		/// <summary>
		/// Version comparer - compares the dot separated numbers of both versions one by one
		/// </summary>
		/// <param name="v1">Possible new version</param>
		/// <param name="v2">Current version</param>
		/// <returns>True if v1 is greater than v2</returns>
		public static bool IsVersionGreater(string v1, string v2)
		{
			// Missing parts count as 0, so "1.2" against "1.2.0" is false and "1.2.1" against
			// "1.2" is true. Equal versions give false. A part that is not a number becomes -999,
			// and that position is skipped on both sides, so "1.x.3" against "1.5.2" is true. A
			// null argument throws.
			bool retVal = false;
			// Naming inside comes from comparison method: " Is V1 greater than V2"

			// Go to array, which saves also how much left and right version have numbers 
			var splitV1 = v1.Split('.');
			var splitV2 = v2.Split('.');
			var maxLength = Math.Max(splitV1.Length, splitV2.Length);
			var arrV1Numbers = new int[maxLength];
			var arrV2Numbers = new int[maxLength];

			// Clear the arrays
			Array.Clear(arrV1Numbers, 0, maxLength);
			Array.Clear(arrV2Numbers, 0, maxLength);

			// use ref to change the numbers to int (also returns true if succeeds to transfer to int and therfor catches our max number)
			int index = 0;
			foreach (var v in splitV1)
			{
				if (!int.TryParse(v, out arrV1Numbers[index]))
				{
					// Transfer unit to give marker that problem occured
					arrV1Numbers[index] = -999;
				}
				index++;
			}
			index = 0;
			foreach (var v in splitV2)
			{
				if (!int.TryParse(v, out arrV2Numbers[index]))
				{
					// Transfer unit to give marker that problem occured
					arrV2Numbers[index] = -999;
				}
				index++;
			}

			// Now step one by one and compare
			for (int i = 0; i < maxLength; i++)
			{
				// Each number must me 0 or bigger
				if (arrV1Numbers[i] != -999 && arrV2Numbers[i] != -999)
				{
					// Right has bigger number
					if (arrV1Numbers[i] < arrV2Numbers[i])
					{
						retVal = false;
						break;
					}
					// Left has bigger number
					if (arrV1Numbers[i] > arrV2Numbers[i])
					{
						retVal = true;
						break;
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Converts a version number to decimal
		/// NOTES: 
		/// - cuts off any version parts if the decimal part is to big. e.g. v9.2.1.0 would be translated to 9.202099999994
		/// - last two digit (e.g. 08)  don't get saved as decimal when converted. i.e. v9.99.05 ==> 9.990599999997
		/// </summary>
		/// <param name="versionNumber">The version number to be converted; e.g. v1.2.3.4</param>
		/// <returns>Decimal that represents the version number ; e.g. v1.2.3.4 ==> 1.20030004</returns>
		public static decimal ConvertVersionNumberToDecimal(string versionNumber)
		{
			char sptChar = '.';
			StringBuilder versionBuilder = new StringBuilder();

			// First set the mayor version and then all other (they will be pad with the number of zero simbols - e.g. '3' ==> '0003')
			string[] versionParts = versionNumber.Split(sptChar);
			for (int i = 0; i < versionParts.Length; i++)
			{
				if (i == 0)
					versionBuilder.Append(versionParts[i]).Append(sptChar);
				else
				{
					long versionPart = MqCenUtils.IfNullL(versionParts[i]);
					versionBuilder.Append(versionPart.ToString("0000"));
				}
			}

			string versionValue = versionBuilder.ToString();

			decimal converted;
			// The built string always uses '.', so it is parsed with the invariant culture. A failed
			// parse leaves the value at 0.
			decimal.TryParse(versionValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out converted);

			// NOTES if the decimal part is to big; cut off the last number
			int dotPos = versionValue.IndexOf('.');
			int decimalPartLength = versionValue.Length - dotPos - 1;

			// While the integer part is longer than four characters, the whole value is divided by
			// ten; more than 14 decimals are cut back to 14.
			if (dotPos > 4 || decimalPartLength > 14)
			{
				do
				{
					if (dotPos > 4)
						converted /= 10; // we divide to get rid of last number
					versionValue = converted.ToString("G29", System.Globalization.CultureInfo.InvariantCulture);
					dotPos = versionValue.IndexOf('.');
					decimalPartLength = versionValue.Length - dotPos - 1;
					if (decimalPartLength > 14)
					{
						int cut = dotPos + 1 + 14;
						versionValue = versionValue.Substring(0, Math.Min(cut, versionValue.Length));
						decimal.TryParse(versionValue, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out converted);
					}
				}
				while (dotPos > 4 || decimalPartLength > 14);
			}

			return converted;
		}
		#endregion

	}
}
