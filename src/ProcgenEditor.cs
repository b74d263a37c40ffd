/*
 * Binds a panel of UI sliders to the ForestData of a TilePlacement's forest so that generation
 * settings can be tuned at runtime. Init stores the TilePlacement, copies the current values into
 * every slider through Setup, and only then registers change listeners. Each listener copies its
 * slider's value into its label and into the matching ForestData field. Because Forest is a class,
 * those writes land in the forest's own data. The G key shows or hides the panel root.
 */
using UnityEngine;
using UnityEngine.UI;

public class ProcgenEditor : MonoBehaviour
{
    [SerializeField] GameObject mainObj;
    [SerializeField] Slider lakesProbabilitySlider;
    [SerializeField] Text lakesProbabilityText;
    [SerializeField] Slider minPondSizeSlider;
    [SerializeField] Text minPondSizeText;
    [SerializeField] Slider tallGrassTilesAroundLakesSlider;
    [SerializeField] Text tallGrassTilesAroundLakesText;
    [SerializeField] Slider generalPropSlider;
    [SerializeField] Text generalPropText;
    [SerializeField] Slider minTreeDistanceSlider;
    [SerializeField] Text minTreeDistanceText;
    [SerializeField] Slider bushesSlider;
    [SerializeField] Text bushesText;
    [SerializeField] Slider propsAroundTreesSlider;
    [SerializeField] Text propsAroundTreesText;
    [SerializeField] Slider rocksInsideLakesSliders;
    [SerializeField] Text rocksInsideLakesText;
    [SerializeField] Slider liliesInsideLakesSlider;
    [SerializeField] Text liliesInsideLakesText;
    [SerializeField] Slider rocksInsideDirtSlider;
    [SerializeField] Text rocksInsideDirtText;
    [SerializeField] Slider flowersAndGrassSlider;
    [SerializeField] Text flowersAndgrassText;
    [SerializeField] Slider flowersSlider;
    [SerializeField] Text flowersText;
    [SerializeField] Slider treeClumbsProbabilitySlider;
    [SerializeField] Text treeClumbsProbabilityText;

    /// <summary>
    /// Set only by Init. Setup reads through it, and every listener writes through it to
    /// getForest.data, so nothing here works before Init.
    /// </summary>
    TilePlacement tilePlacement;
    // Start is called before the first frame update
    void Start()
    {
        
    }
    public void Init(TilePlacement _tilePlacement) {
        tilePlacement = _tilePlacement;
        Setup();
        // Listeners are added after Setup, so the values copied in there raise no change events
        // and write nothing back. The labels keep their scene text until a slider first moves.
        // Each call to Init adds one more listener per slider, so calling it twice makes each
        // change run twice.
        lakesProbabilitySlider.onValueChanged.AddListener((float arg) =>
        {
            lakesProbabilityText.text = lakesProbabilitySlider.value.ToString();
            tilePlacement.getForest.data.lakesProbability = lakesProbabilitySlider.value;
        });
        minPondSizeSlider.onValueChanged.AddListener((float arg) =>
        {
            minPondSizeText.text = minPondSizeSlider.value.ToString();
            // The cast truncates toward zero. A slider value of 5.9 stores 5 while the label shows
            // 5.9.
            tilePlacement.getForest.data.minPondSize = (int)minPondSizeSlider.value;
        });
        tallGrassTilesAroundLakesSlider.onValueChanged.AddListener((float arg) =>
        {
            tallGrassTilesAroundLakesText.text = tallGrassTilesAroundLakesSlider.value.ToString();
            tilePlacement.getForest.data.tallGrassTilesAroundLake_Probability = tallGrassTilesAroundLakesSlider.value;
        });
        generalPropSlider.onValueChanged.AddListener((float arg) =>
        {
            generalPropText.text = generalPropSlider.value.ToString();
            tilePlacement.getForest.data.generalProp_Probability = generalPropSlider.value;
        });
        minTreeDistanceSlider.onValueChanged.AddListener((float arg) =>
        {
            minTreeDistanceText.text = minTreeDistanceSlider.value.ToString();
            tilePlacement.getForest.data.minTreeDistance = minTreeDistanceSlider.value;
        });
        bushesSlider.onValueChanged.AddListener((float arg) =>
        {
            bushesText.text = bushesSlider.value.ToString();
            tilePlacement.getForest.data.bushes_Probability = bushesSlider.value;
        });
        propsAroundTreesSlider.onValueChanged.AddListener((float arg) =>
        {
            propsAroundTreesText.text = propsAroundTreesSlider.value.ToString();
            tilePlacement.getForest.data.propsAroundTrees_Probability = propsAroundTreesSlider.value;
        });
        rocksInsideLakesSliders.onValueChanged.AddListener((float arg) =>
        {
            rocksInsideLakesText.text = rocksInsideLakesSliders.value.ToString();
            tilePlacement.getForest.data.rocksInsideLakes_Probability = rocksInsideLakesSliders.value;
        });
        liliesInsideLakesSlider.onValueChanged.AddListener((float arg) =>
        {
            liliesInsideLakesText.text = liliesInsideLakesSlider.value.ToString();
            tilePlacement.getForest.data.liliesInsideLakes_Probability = liliesInsideLakesSlider.value;
        });
        rocksInsideDirtSlider.onValueChanged.AddListener((float arg) =>
        {
            rocksInsideDirtText.text = rocksInsideDirtSlider.value.ToString();
            tilePlacement.getForest.data.rocksInsideDirt_Probability = rocksInsideDirtSlider.value;
        });
        flowersAndGrassSlider.onValueChanged.AddListener((float arg) =>
        {
            flowersAndgrassText.text = flowersAndGrassSlider.value.ToString();
            tilePlacement.getForest.data.flowers_grass_Probability = flowersAndGrassSlider.value;
        });
        flowersSlider.onValueChanged.AddListener((float arg) =>
        {
            flowersText.text = flowersSlider.value.ToString();
            tilePlacement.getForest.data.flowers_Probability = flowersSlider.value;
        });
        treeClumbsProbabilitySlider.onValueChanged.AddListener((float arg) =>
        {
            treeClumbsProbabilityText.text = treeClumbsProbabilitySlider.value.ToString();
            tilePlacement.getForest.data.treeClumbsProbability = treeClumbsProbabilitySlider.value;
        });
    }
    /// <summary>
    /// Copies ForestData into the sliders. Slider.value clamps to each slider's min and max, so a
    /// stored value outside that range appears clamped here but stays unchanged in the data until
    /// the slider moves.
    /// </summary>
    void Setup() {
        lakesProbabilitySlider.value = tilePlacement.getForest.data.lakesProbability;
        minPondSizeSlider.value = tilePlacement.getForest.data.minPondSize;
        tallGrassTilesAroundLakesSlider.value = tilePlacement.getForest.data.tallGrassTilesAroundLake_Probability;
        generalPropSlider.value = tilePlacement.getForest.data.generalProp_Probability;
        minTreeDistanceSlider.value = tilePlacement.getForest.data.minTreeDistance;
        bushesSlider.value = tilePlacement.getForest.data.bushes_Probability;
        propsAroundTreesSlider.value = tilePlacement.getForest.data.propsAroundTrees_Probability;
        rocksInsideLakesSliders.value = tilePlacement.getForest.data.rocksInsideLakes_Probability;
        liliesInsideLakesSlider.value = tilePlacement.getForest.data.liliesInsideLakes_Probability;
        rocksInsideDirtSlider.value = tilePlacement.getForest.data.rocksInsideDirt_Probability;
        flowersAndGrassSlider.value = tilePlacement.getForest.data.flowers_grass_Probability;
        flowersSlider.value = tilePlacement.getForest.data.flowers_Probability;
        treeClumbsProbabilitySlider.value = tilePlacement.getForest.data.treeClumbsProbability;

    }

    // Update is called once per frame
    void Update()
    {
        // Flips mainObj's active state on each G press. This check runs only while this
        // component's own object is active.
        if (Input.GetKeyDown(KeyCode.G)) mainObj.SetActive(!mainObj.activeSelf);
    }
}
