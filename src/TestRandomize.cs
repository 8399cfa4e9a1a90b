/*
 * Simulates 1000 rounds of up to five rising stakes from a balance of 1000 and logs the final
 * balance. Each step costs 5, 10, 15, 20 and then 25, adding twice the stake to G. A step wins G
 * with chance 1/4 and loses with chance 1/4.
 */
using UnityEngine;

public class TestRandomize : MonoBehaviour {

	// Use this for initialization
	void Start () {
		
	
	}
	
	// Update is called once per frame
	void Update () {
		
	}

	public void onClick()
	{
		int x = 1000;

		int i, j, n;

		int max = 1000;

		int G;
		
		int d = 5;

		int win = 0;
		int lose = 0;

		for(i = 0; i < max; i ++)
		{
			G = 0;

			j = 1;

			for(n = 0; n < d; n ++)
			{
				x -= d * j;
				
				G += 2 * d * j;
				
				j ++;
				
				if (Random.Range(0, 2) == 1)
				{
					if (Random.Range(0, 2) == 1)
					{
						win++;
						x += G;
						break;
					}
				}
				else if (Random.Range(0, 2) == 1)
				{
					lose ++;
					break;
				}
			}
		}

		Debug.Log(x);
	}
}
