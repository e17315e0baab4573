/*
 * A drawable layer that turns an XML map layer into a list of tiles and draws them. The
 * constructor reads the Depth and SubDepth properties and splits the layer's comma-separated tile
 * ids. CreateTiles maps each nonzero id to its grid row and column, plus the tileset and the index
 * within it, using each tileset's tile count in order. Draw scrolls by the camera scaled by 1 -
 * Depth on axes where the map exceeds 800 by 600. It then copies each tile's cell from its tileset
 * texture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using System.Xml;

namespace MissionToDepths.Action.Token {
	internal class TileLayer : Token {
		// 表示するタイルの配列
		private LinkedList<Tile> Tiles = new LinkedList<Tile>();

		/// <summary>
		/// タイルレイヤークラスのコンストラクタ
		/// </summary>
		/// <param name="floor">配置するフロア</param>
		/// <param name="node">データを含んだXMLのレイヤー</param>
		/// <param name="tileNum">各タイルのセットが持つタイルの数</param>
		public TileLayer(Floor floor, XmlNode node, int[] tileNum) : base(floor, Vector2.Zero, "", true) {
			// プロパティを見て必要な値を設定
			foreach ( XmlNode property in node.SelectNodes("properties/property") ) {
				if ( property.Attributes["name"].Value == "Depth" ) {
					Depth = Convert.ToSingle(property.Attributes["value"].Value);
				}
				if ( property.Attributes["name"].Value == "SubDepth" ) {
					SubDepth = Convert.ToSingle(property.Attributes["value"].Value);
				}
			}

			
			
			// そのデータを取得
			string data = node.SelectNodes("data")[0].InnerText;

			// データを値ごとに','から区切り配列にする
			string[] strArray = data.Split(',');

			// 表示すべきタイルの配列を作成
			CreateTiles(strArray, Convert.ToInt32(node.Attributes["width"].Value), tileNum);
		}

		/// <summary>
		/// 表示すべきタイルの配列を作成
		/// </summary>
		/// <param name="data">タイルの情報の配列</param>
		/// <param name="colnum">列の数</param>
		/// <param name="tileNum">各タイルのセットが持つタイルの数</param>
		private void CreateTiles(string[] data, int colnum, int[] tileNum) {

			// int型に変換
			int[] intData = new int[data.Count()];
			// Ids are shifted down by one, so an empty cell (0) becomes -1 and is skipped below.
			for ( int i = 0 ; i < data.Count() ; i++ )
				intData[i] = Convert.ToInt32(data[i]) - 1;

			// データを見て表示すべきタイルの配列を作る
			for ( int cnt = 0 ; cnt < intData.Count() ; cnt++ ) {
				if ( intData[cnt] >= 0 ) {
					int num = intData[cnt];

					// タイルセットを探す
					int i = 0;
					// Subtracts each set's count until the id fits; with counts {64, 32}, id 70
					// becomes 69, which is index 5 of set 1.
					for ( ; i < tileNum.Count() ; i++ ) {
						if ( num < tileNum[i] )
							break;
						num -= tileNum[i];
					}

					// Cells run row by row: with a width of 20, cell 45 is row 2, column 5.
					Tiles.AddLast(new Tile(cnt / colnum, cnt % colnum, i, num));
				}
			}
		}

		public override void Draw(SpriteBatch spriteBatch) {
			// On a scrolled axis, Depth 0 moves with the camera and Depth 0.5 at half speed; the
			// result is truncated to whole pixels.
			Vector2 drawBase = Floor.Camera.DrawBase;

			// ステージローカルだったら
			if ( Floor.MapSize.X > 800 )
				drawBase.X = (int)( drawBase.X * ( 1 - Depth ) );
			if ( Floor.MapSize.Y > 600 )
				drawBase.Y = (int)( drawBase.Y * ( 1 - Depth ) );


			// Nothing is drawn while debug mode shows the geography as wireframe.
			if ( !Floor.Game.IsDebugMode || !Floor.Scene.ActDebugManager.WireGeography ) {
				spriteBatch.Begin();

				// LinkedListを使っていて、順番が出力される順番に並んでいるようにすることが
				// 保障されているようなのでforeachで出力している
				foreach ( Tile tile in Tiles ) {
					// Tile columns in the tileset: with a 256-pixel-wide set and 32-pixel tiles,
					// index 10 comes from column 2, row 1.
					int column = Floor.TileSets[tile.SetNum].Width / Floor.TileW;

					spriteBatch.Draw(Floor.TileSets[tile.SetNum], new Vector2(tile.j * Floor.TileW, tile.i * Floor.TileH) - drawBase, new Rectangle((tile.Num % column) * Floor.TileW, (tile.Num / column) * Floor.TileH, Floor.TileW, Floor.TileH), Color.White);
				}
				
				spriteBatch.End();
			}

		}
	}

	/// <summary>
	/// タイル情報を格納する構造体
	/// </summary>
	internal struct Tile {
		/// <summary>
		/// i is the row and j the column in the layer grid; SetNum selects the tileset and Num the
		/// tile within it.
		/// </summary>
		public int i, j;
		public int SetNum;
		public int Num;

		public Tile(int in_i, int in_j, int setNum, int num) {
			i = in_i;
			j = in_j;
			SetNum = setNum;
			Num = num;
		}
	}
}
