/*
 * Cloud services demo with no members; all behaviour comes from NPDisabledFeatureDemo.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VoxelBusters.NativePlugins.Demo
{
	public class CloudServicesDemo : NPDisabledFeatureDemo
	{
	}
}
