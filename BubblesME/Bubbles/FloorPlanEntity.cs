/*
 * Holds raw image bytes privately; a new instance starts with them null.
 */
using Newtonsoft.Json;
using RestIntegration;

namespace Bubbles
{
	public class FloorPlanEntity
	{
		private byte[] imageData { get; set; }
		
		public FloorPlanEntity()
		{
			
		}
	}
}
