/*
 * Stand-in for MonoMod's IL cursor (and the Cecil method it points at): only the name that the
 * plugin's log line reads.
 */
namespace Mono.Cecil {
	public class MethodDefinition {
		public MethodDefinition(string fullName) => FullName = fullName;

		public string FullName { get; }
	}
}

namespace MonoMod.Cil {
	public class ILCursor {
		public ILCursor(Mono.Cecil.MethodDefinition method) => Method = method;

		public Mono.Cecil.MethodDefinition Method { get; }
	}
}
