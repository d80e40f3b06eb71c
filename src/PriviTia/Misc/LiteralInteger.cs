/*
 * Each struct stands for one fixed integer from 0 to 10, so a number can be passed as a type
 * argument. Generic code such as SmallRange reads it with default(T).value, which works because
 * the structs carry no state.
 */
namespace PriviTia.Misc {
	public struct LiteralInt0 : ILiteralInteger {
		public int value => 0;
	}
	
	public struct LiteralInt1 : ILiteralInteger {
		public int value => 1;
	}
	
	public struct LiteralInt2 : ILiteralInteger {
		public int value => 2;
	}
	
	public struct LiteralInt3 : ILiteralInteger {
		public int value => 3;
	}
	
	public struct LiteralInt4 : ILiteralInteger {
		public int value => 4;
	}
	
	public struct LiteralInt5 : ILiteralInteger {
		public int value => 5;
	}
	
	public struct LiteralInt6 : ILiteralInteger {
		public int value => 6;
	}
	
	public struct LiteralInt7 : ILiteralInteger {
		public int value => 7;
	}
	
	public struct LiteralInt8 : ILiteralInteger {
		public int value => 8;
	}
	
	public struct LiteralInt9 : ILiteralInteger {
		public int value => 9;
	}
	
	public struct LiteralInt10 : ILiteralInteger {
		public int value => 10;
	}
}
