/*
 * Serialized asset of image entries keyed by type; both lookups take the first entry whose type
 * matches, one picking a random image with its size and sprite name, the other returning the
 * parallel arrays whole.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "Data", menuName = "ScriptableObjects/PipelineInfoData", order = 1)]
public class PipelineInfoData : ScriptableObject
{
    [SerializeField]
    InputImage[] inputImages;

    public (string, string, float, float, string) getInputImage(string type)
    {
        for(int i = 0; i < inputImages.Length; i++)
        {
            if(inputImages[i].type == type)
            {
                // The index drawn here also indexes width, height and spriteName, so those arrays
                // need at least as many items as images, which must be non-empty.
                int index = Random.Range(0, inputImages[i].images.Length);
                return (inputImages[i].images[index], inputImages[i].req_type, inputImages[i].width[index], inputImages[i].height[index], inputImages[i].spriteName[index]);
            }
        }
        // An unmatched type gives null strings and zero sizes.
        return default;
    }

    public (string[], string, float[], float[], string[]) getAllInputImages(string type)
    {
        for (int i = 0; i < inputImages.Length; i++)
        {
            if (inputImages[i].type == type)
            {
                return (inputImages[i].images, inputImages[i].req_type, inputImages[i].width, inputImages[i].height, inputImages[i].spriteName);
            }
        }
        return default;
    }

    [System.Serializable]
    public class InputImage
    {
        public string type;
        public string[] images;
        public float[] width, height;
        public string[] spriteName;
        public string req_type = "asset";
    }
}
