/*
 * Carries a phone number and its validity flag; the constructor leaves Email unset.
 */
namespace CYVITIX.Service.Base.Models.PhoneNumber;

using PhoneNumbers;

public class PhoneNumberFormattingResult
{
	public PhoneNumberFormattingResult(string number, bool valid)
	{
		this.Valid = valid;
		this.Number = number;
	}

	public bool Valid { get; set; }

	public string Number { get; set; }

	public string Email { get; set; }

}
