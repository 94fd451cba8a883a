using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;
using VoxelBusters.Utility;

namespace VoxelBusters.NativePlugins.Demo
{
	/// <summary>
	/// Empty placeholder whose behaviour all comes from NPDisabledFeatureDemo.
	/// </summary>
	public class BillingDemo : NPDisabledFeatureDemo
	{
	}
}
