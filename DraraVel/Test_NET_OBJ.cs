/*
 * Synced fields drive a one-shot action: when dosomething is true, the update clears it and
 * requests a proxy object named by texture.
 */
using System;
using DraraVel.Network;
using UnityEngine;

namespace DraraVel
{
	public class Test_NET_OBJ : BaseNetworkObjectController<Test_NET_OBJ>
	{
		[NetSyncField]
		public string texture = "";

		[NetSyncField]
		public bool dosomething;

		protected override void SharedUpdate()
		{
			if (dosomething)
			{
				// Clearing first makes each set of the flag create just one proxy.
				dosomething = false;
				BaseServerAbstractionLayer.CreateProxyObject(Guid.Empty, texture);
			}
		}
	}
}
