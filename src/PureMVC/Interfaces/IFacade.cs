using System.Collections.Generic;

namespace PureMVC.Interfaces
{
	public interface IFacade : INotifier
	{
		void RegisterProxy(IProxy proxy);

		IProxy RetrieveProxy(string proxyName);

		bool HasProxy(string proxyName);

		void RegisterMediator(IMediator mediator);

		IMediator RetrieveMediator(string mediatorName);

		IMediator RemoveMediator(string mediatorName);

		bool HasMediator(string mediatorName);

		/// <summary>
		/// Removes every mediator whose name is not in except; null removes them all.
		/// </summary>
		void RemoveAllMediator(List<string> except = null);
	}
}
