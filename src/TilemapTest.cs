/*
 * Fills a 100 by 100 tilemap with randomly chosen, randomly tinted copies of baseTile's sprite,
 * one row per frame, then lowers the tilemap's alpha every two seconds; tilemap and baseTile must
 * be assigned before Start.
 */
using UnityEngine;
using UnityEngine.Tilemaps;
using System.Collections;

public class TilemapTest : MonoBehaviour
{
    public Tilemap tilemap;

    public Tile baseTile;
    Tile[] arrTiles;

    void Awake()
    {
    }

    private void Start()
    {
        StartCoroutine(InitData());
    }

    IEnumerator InitData()
    {
        int levelW = 100;
        int levelH = 100;

        int tileNum = 6;
        arrTiles = new Tile[tileNum];
        for(int i=0;i< tileNum; i++)
        {
            arrTiles[i] = ScriptableObject.CreateInstance<Tile>();
            arrTiles[i].color = new Color(Random.Range(0, 1.0f), Random.Range(0, 1.0f), Random.Range(0, 1.0f), 1);
            arrTiles[i].sprite = baseTile.sprite;
        }

        for (int i = 0; i < levelH; i++)
        {
            for (int j = 0; j < levelW; j++)
            {
                tilemap.SetTile(new Vector3Int(j, i, 0), arrTiles[Random.Range(0, arrTiles.Length)]);
            }
            yield return null;
        }
        while (true)
        {
            yield return new WaitForSeconds(2);
            Color color = tilemap.color;
            // The step is the last frame's delta, not the two seconds waited, so each fade step is
            // small.
            color.a -= Time.deltaTime;
            tilemap.color = color;
        }
    }
}
