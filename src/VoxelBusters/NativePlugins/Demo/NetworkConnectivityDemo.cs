/*
 * Network connectivity demo with no members; all behaviour comes from NPDisabledFeatureDemo.
 */
using UnityEngine;

namespace VoxelBusters.NativePlugins.Demo
{
	public class NetworkConnectivityDemo : NPDisabledFeatureDemo
	{
	}
}
