/*
 * Error response that passes its ApiError unchanged to the ErrorResponse base.
 */
namespace CYVITIX.Service.Base.Models.Responses;

public class InternalServerError : ErrorResponse
{
	public InternalServerError(ApiError error) :
		base(error)
	{
	}
}
