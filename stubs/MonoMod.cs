/*
 * Stand-in for MonoMod's IL cursor (and the Cecil method it points at): only the name that the
 * plugin's log line reads.
 */
namespace Mono.Cecil {
	public class MethodDefinition {
		public string FullName { get; }
	}
}

namespace MonoMod.Cil {
	public class ILCursor {
		public Mono.Cecil.MethodDefinition Method { get; }
	}
}
