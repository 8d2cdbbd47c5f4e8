using System.Text;

/// <summary>
/// The save file's encoding: the UTF-8 bytes of the text, each XORed with the key's bytes in
/// turn. DecodeString with the same key gives the text back.
/// </summary>
public static class Offuscate
{
	public static byte[] EncodeString(string _Text, byte[] _Key) {
		return Apply(Encoding.UTF8.GetBytes(_Text), _Key);
	}

	public static string DecodeString(byte[] _Data, byte[] _Key) {
		return Encoding.UTF8.GetString(Apply(_Data, _Key));
	}

	private static byte[] Apply(byte[] _Data, byte[] _Key) {
		byte[] result = new byte[_Data.Length];
		for (int i = 0; i < _Data.Length; i++) {
			result[i] = (byte)(_Data[i] ^ _Key[i % _Key.Length]);
		}
		return result;
	}
}
