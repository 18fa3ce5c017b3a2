/*
 * Declares the contract that turns one API method request into an asynchronous response.
 */
using System.Threading.Tasks;

namespace DSARestService.ClientInterfaces
{
    public interface IDispatcher
    {
        Task<ApiResponse> Dispatch(BaseApiMethod method);
    }
}
