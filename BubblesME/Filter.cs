/*
 * One node of a collapsible filter tree. Init with a FilterModel builds a child Filter for each
 * sub-filter, and each child repeats that step, so the whole tree is created at once. A node
 * without sub-filters is a leaf: clicking it sends its filter as a CatalogFiltering message.
 * Clicking a category expands or collapses its scroll view instead. Selected recolours leaves from
 * the callback data, and ForceExpand reopens a saved selection by child name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class Filter : MyMonoBehaviour
{
	[SerializeField] private float YMod;
	[SerializeField] private TextMeshProUGUI TMPName;
	[SerializeField] private GameObject Divider;
	[SerializeField] private GameObject ArrowClosed;
	[SerializeField] private GameObject ArrowOpen;
	[SerializeField] private LayoutElement LayoutElement;
	[SerializeField] private GameObject ScrollView;
	[SerializeField] private GameObject FilterPrefab;
	[SerializeField] private Transform FilterParent;
	[SerializeField] private RectTransform Content;
	[SerializeField] private Color CatagoryColor;
	[SerializeField] private Color LeafColor;
	[SerializeField] private Color LeafSelectedColor;
	[SerializeField] private RectTransform rectTransform;

	private bool Expanded;
	private FilterModel FilterModel;
	private bool Leaf; //Needed to not run sub filter steps
	private string Parent;

	public override void Awake()
	{
		base.Awake();
	}
	void Start()
	{
		rectTransform = this.gameObject.GetComponent<RectTransform>();
	}
	public void Init(string name)
	{
		TMPName.text = name;
	}
	public void Init(FilterModel filter)
    {
		FilterModel = filter;
		TMPName.text = FilterModel.Name;
		TMPName.color = CatagoryColor;
		CreateSubFilters();
    }
	public void Init(FilterModel filter, string parent)
	{
		FilterModel = filter;
		TMPName.text = FilterModel.Name;
		TMPName.color = CatagoryColor;
		Parent = parent;
		CreateSubFilters();
	}

	public void OnClick()
	{
		OnClick(true);
	}

	public void OnClick(bool sendMessage)
    {
		if (Leaf)
        {
			if (sendMessage)
			{
				// Change Textures and sent message to filter textures
				string msg = FilterModel.Name + "," + FilterModel.Filter + "," +  FilterModel.SearchParam + "," + Parent;
				aja.SendMessage("CatalogFiltering", "", "", msg);
			}
			else
            {
				// Called with false to restore a saved selection: only the colour changes and no
				// message is sent.
				TMPName.color = LeafSelectedColor;
			}
		}
		else
        {
			// Collapsed height is 100. Expanded height is the content height plus YMod, for
			// example 400 + 120 = 520, and is set again below once Expanded is true.
			LayoutElement.preferredHeight = Expanded ? 100f : Content.sizeDelta.y + YMod;
			Expanded = !Expanded;
			ArrowClosed.SetActive(!Expanded);
			ArrowOpen.SetActive(Expanded);
            ScrollView.SetActive(Expanded);
			if (Expanded == false)
            {
				// Closing a category resets the catalog to all products.
				aja.SendMessage("CatalogFiltering", "", "", "All");
			}
			else
            {
				LayoutElement.preferredHeight = Content.sizeDelta.y + YMod;
			}
		}
	}
	public void Selected()
    {
		string[] messageParts = CallbackObject.PassThruData.Split(',');

		// Categories ignore the callback. The leaf whose Name equals the first field is
		// highlighted, and every other leaf is reset.
		if (!Leaf)
			return;
		
		// Filtering to all products
		if (messageParts[0] == "All" || messageParts[0] != FilterModel.Name)
		{
			TMPName.color = LeafColor;
		}
		else if (messageParts[0] == FilterModel.Name)
		{
			TMPName.color = LeafSelectedColor;
		}
	}

	public void CreateSubFilters()
	{
		if (FilterModel.SubFilter != null)
		{
			// An empty list also makes a leaf, but unlike the null branch it keeps the category
			// colour.
			Leaf = FilterModel.SubFilter.Count == 0 ? true : false;
			foreach (FilterModel filter in FilterModel.SubFilter)
			{
				CreateSubFilter(filter);
			}
		}
		else
		{
			Leaf = true;
			TMPName.color = LeafColor;
		}

		Divider.SetActive(!Leaf);
		ArrowClosed.SetActive(!Leaf);
	}

	public void CreateSubFilter(FilterModel filterModel)
	{
		var gameObject = GameObject.Instantiate(FilterPrefab, FilterParent);
		// The GameObject takes the model Name so ForceExpand can find it.
		gameObject.name = filterModel.Name;
		var filter = gameObject.GetComponent<Filter>();
		// Uses the serialized rectTransform reference, because the new instance's Start has not
		// run yet.
		filter.rectTransform.sizeDelta = new Vector2(filter.rectTransform.rect.width, 65);
		filter.Init(filterModel, FilterModel.Name);
	}

	public void ForceExpand(string name)
    {
		for (int i = 0; i < FilterParent.childCount; i++)
		{
			GameObject go = FilterParent.GetChild(i).gameObject;
			if (go.name == name)
			{
				go.GetComponent<Filter>().OnClick(false);
			}
		}
	}
}
