/*
 * Categories of status-code origin; RpcErrorHelper switches on these to choose a message.
 */
namespace Ixvevo.Bridge.Client.Error
{
	public enum ErrorOrigin
	{
		Unknown,
		/// <summary>
		/// Maps to the Success message.
		/// </summary>
		NoError,
		System,
		Service,
		ServiceHost,
		Client
	}
}
