/*
 * Phone number helpers built on libphonenumber, with US as the default region for numbers written
 * without a country code.
 */
using System;
using PhoneNumbers;

public static class StringExtension
{
	public static bool IsPhoneNumber(this string number)
	{
		PhoneNumberUtil instance = PhoneNumberUtil.GetInstance();
		try
		{
			// Parse throws on unparseable input, so such input is reported as not a phone number.
			PhoneNumber parsedNumber = instance.Parse(number, "US");
			return instance.IsValidNumber(parsedNumber);
		}
		catch (Exception)
		{
		}
		return false;
	}

	public static string GetPhoneNumber(this string number, bool forceE164 = false)
	{
		PhoneNumberUtil instance = PhoneNumberUtil.GetInstance();
		// Invalid numbers give "".
		if (number.IsPhoneNumber())
		{
			try
			{
				PhoneNumber parsedNumber = instance.Parse(number, "US");
				// When forced, the number is always in E.164 form; otherwise US numbers use
				// national format and all others use international format.
				if (forceE164)
				{
					return instance.Format(parsedNumber, PhoneNumberFormat.E164);
				}
				if (instance.IsValidNumberForRegion(parsedNumber, "US"))
				{
					return instance.Format(parsedNumber, PhoneNumberFormat.NATIONAL);
				}
				return instance.Format(parsedNumber, PhoneNumberFormat.INTERNATIONAL);
			}
			catch (Exception)
			{
			}
		}
		return "";
	}

	/// <summary>
	/// The first letter of a name, or "" when the name is empty.
	/// </summary>
	public static string FirstLetter(this string name) => string.IsNullOrEmpty(name) ? "" : name.Substring(0, 1);
}
