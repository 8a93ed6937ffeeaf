using System.Collections.Generic;

// Sounds of a building type, from the "Audio" sheet: 1 type, 2 pick up, 3 place, 4 collect,
// 5 steal; an empty cell means no sound.
public class AudioReference {
	public TileObject.Type type;
	public string pickupSound;
	public string placeSound;
	public string collectSound;
	public string stealSound;

	private static List<AudioReference> listAudio = new List<AudioReference>();

	public static void Init(string data) {
		listAudio.Clear();
		int rows;
		string[,] a = CSVReader.GetDataReference("Audio", data, out rows);
		for (int i = 0; i < rows; i++) {
			AudioReference r = new AudioReference();
			r.type = (TileObject.Type)BuildingReference.Num(a[i, 1]);
			r.pickupSound = a[i, 2].Trim();
			r.placeSound = a[i, 3].Trim();
			r.collectSound = a[i, 4].Trim();
			r.stealSound = a[i, 5].Trim();
			listAudio.Add(r);
		}
	}

	public static AudioReference Get(int type) {
		return Get((TileObject.Type)type);
	}

	public static AudioReference Get(TileObject.Type type) {
		for (int i = 0; i < listAudio.Count; i++) {
			if (listAudio[i].type == type) {
				return listAudio[i];
			}
		}
		return null;
	}
}
