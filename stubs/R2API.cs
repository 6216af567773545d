/*
 * Stand-in for R2API's content addition: a buff added here joins the content the game loads, and so
 * the buff catalog.
 */
using System.Collections.Generic;
using RoR2;

namespace R2API {
	public static class ContentAddition {
		internal static readonly List<BuffDef> buffDefs = new List<BuffDef>();

		/// <summary>Refuses a null buff or one added before.</summary>
		public static bool AddBuffDef(BuffDef buffDef) {
			if (!buffDef || buffDefs.Contains(buffDef))
				return false;
			buffDefs.Add(buffDef);
			return true;
		}
	}
}
