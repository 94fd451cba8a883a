/*
 * Game services demo that adds leaderboard and achievement fields to NPDisabledFeatureDemo: an
 * inspector-set time scope and result limit, plus selection state.
 */
using UnityEngine;
using UnityEngine.UI;

namespace VoxelBusters.NativePlugins.Demo
{
	public class GameServicesDemo : NPDisabledFeatureDemo
	{
		#region Fields

		[SerializeField]
		[Header("Leaderboard Properties")]
		private eLeaderboardTimeScope	m_timeScope;

		[SerializeField]
		private int						m_maxScoreResults	= 20;

		private Leaderboard				m_curLeaderboard;

		/// <summary>
		/// Both selection indices start at -1, and both ID lists start as empty arrays rather than
		/// null.
		/// </summary>
		private int						m_curLeaderboardGIDIndex	= -1;

		private string					m_curLeaderboardGID;

		private string[]				m_leaderboardGIDList		= new string[0];

		private int						m_curAchievementGIDIndex	= -1;

		private string					m_curAchievementGID;

		private string[]				m_achievementGIDList		= new string[0];

		#endregion
	}
}
