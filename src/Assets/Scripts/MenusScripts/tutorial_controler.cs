/*
 * Shows a paged tutorial loaded from a text file in the streaming assets Tutorials folder. Pages
 * are separated by '/', and each page holds its text and, after a '*', an optional image name that
 * is loaded as a .png from the same folder. Refresh redraws the label, the image and the page dots
 * for the current page; NextPage and PrevioucePage clamp the page, redraw and store the page on
 * the persistent object.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

public class tutorial_controler : MonoBehaviour {
	public string tutorial_text;
	public Transform tutorial_label;
	public Transform tutorial_image;

	public Transform footer;
	public Transform page_indicator_on;
	public Transform page_indicator_off;

	public int page_count;
	public int page;

	/// <summary>
	/// Shared object found by the persistant tag; it names the tutorial to show and keeps the page
	/// to resume at.
	/// </summary>
	private persistant pers;
	private List<Transform> page_indicators = new List<Transform>();
	private string root_url;

	void Start () {
		pers = GameObject.FindGameObjectWithTag("persistant").GetComponent<persistant>();
		root_url = Application.streamingAssetsPath + "/";
		
		if(pers.sideview_tutorial != string.Empty)
		{
			if(File.Exists(root_url + "Tutorials/" + pers.sideview_tutorial + ".txt"))
			{
				StreamReader READER = new StreamReader(root_url + "Tutorials/" + pers.sideview_tutorial + ".txt");
				string tut_text = READER.ReadToEnd();
				READER.Close();
				
				// The saved page is set before InitTutorial so that the first Refresh shows it
				// rather than page 0.
				page = pers.sideview_tutorial_page;
				InitTutorial(tut_text);
			}
			else
			{
				Debug.Log("tutorial file does not exist on tutorial_controler Start");
			}
		}
	}
	
	public void InitTutorial(string text)
	{
		tutorial_text = text;
		Refresh();
	}

	public void Refresh()
	{
		page_count = GetPageCount();
		
		// Dots are rebuilt only when the footer and both dot prefabs are assigned; otherwise the
		// old dots stay.
		if(footer != null && page_indicator_on != null && page_indicator_off != null)
		{
			//destroy old indicators
			foreach(Transform tr in page_indicators)
			{
				GameObject.Destroy(tr.gameObject);
			}
			page_indicators.Clear();
			
			//create new set based on number of pages
			page_indicators = CreatePageIndicators(page_count, page);
		}
		
		//set label text
		tutorial_label.GetComponent<UILabel>().text = GetPageText(page);
		
		//tutorial image
		
		Texture2D loaded_page_image = GetPageImage(page);
		if(loaded_page_image)
		{
			tutorial_image.gameObject.SetActive(true);
			tutorial_image.GetComponent<UITexture>().mainTexture = loaded_page_image;
		}
		else
		{
			tutorial_image.gameObject.SetActive(false);
		}
	}

	private Texture2D GetPageImage(int page_index)
	{
		string[] pages = tutorial_text.Split('/');
		// For "Hello*pic/Bye", page 0 splits into "Hello" and "pic", so pic.png is loaded; page 1
		// has no '*' and gets no image.
		string[] pages_data = pages[page_index].Split('*');
		if(pages_data.Length > 1)
		{
			if(File.Exists(root_url + "Tutorials/" + pages_data[1] + ".png"))
			{
				// LoadImage resizes the texture to the file's own dimensions, so 256x256 is only
				// the starting size.
				Texture2D default_img = new Texture2D (256, 256);
				default_img.LoadImage(File.ReadAllBytes( root_url + "Tutorials/" + pages_data[1] + ".png" ));
				return default_img;
			}
			else
			{
				return null;
			}
		}
		else
		{
			return null;
		}	
	}

	private string GetPageText(int page_index)
	{
		string[] pages = tutorial_text.Split('/');
		string[] pages_data = pages[page_index].Split('*');
		return pages_data[0];
	}

	private int GetPageCount()
	{
		string[] pages = tutorial_text.Split('/');
		return pages.Length;
	}
	
	private List<Transform> CreatePageIndicators(int pc, int cp)
	{
		List<Transform> output_indicators = new List<Transform>();
		
		for(int i = 0 ; i < pc ; i++)
		{
			Transform new_ind = null;
			
			if(i == cp)
			{
				new_ind = Instantiate(page_indicator_on) as Transform;
			}
			else
			{
				new_ind = Instantiate(page_indicator_off) as Transform;
			}
			
			new_ind.parent = footer;
			// Dots sit 10 units apart, starting at -(pc*10)/2 in integer maths; with 3 pages they
			// land at -15, -5 and 5.
			float X_offset = i * 10 - (pc * 10) / 2;
			new_ind.localPosition = new Vector3(X_offset,0,0);
			new_ind.localScale = Vector3.one * 16;
			
			output_indicators.Add(new_ind);
		}
		
		return output_indicators;
	}
	
	public void NextPage()
	{
		page ++;
		// Stops at the last page; the page is then saved so that Start resumes here the next time
		// this tutorial loads.
		if(page >= page_count)
		{
			page = page_count - 1;
		}
		Refresh();
		
		pers.sideview_tutorial_page = page;
	}
	
	public void PrevioucePage()
	{
		page --;
		if(page < 0)
		{
			page = 0;
		}
		Refresh();
		
		pers.sideview_tutorial_page = page;
	}
}
