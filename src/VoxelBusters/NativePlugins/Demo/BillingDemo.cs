/*
 * Billing demo with no members; all behaviour comes from NPDisabledFeatureDemo.
 */
using UnityEngine;
using UnityEngine.UI;
using VoxelBusters.NativePlugins;

namespace VoxelBusters.NativePlugins.Demo
{
	public class BillingDemo : NPDisabledFeatureDemo
	{
	}
}
