/*
 * Drives one shot marker cloned from Prefab/Bullet. OnShow shows it white with child 0 hidden,
 * ChangeImage reveals child 0, MissColor tints it with TextColor[2], and SetText writes
 * PlayerData._nShootCount into child 1's Text.
 */
using UnityEngine;
using UnityEngine.UI;

// 탄착 표시 (Prefab/Bullet): 자식 0 = 교체 이미지, 자식 1 = 슈팅 번호
public class BulletAni : MonoBehaviour
{
    public void OnShow()
    {
        gameObject.SetActive(true);
        GetComponent<Image>().color = Color.white;
        transform.GetChild(0).gameObject.SetActive(false);
    }

    public void OnHide()
    {
        gameObject.SetActive(false);
    }

    public void MissColor()
    {
        GetComponent<Image>().color = GPUtils.HexToColor(GPUtils.TextColor[2]);
    }

    public void ChangeImage()
    {
        transform.GetChild(0).gameObject.SetActive(true);
    }

    public void SetText()
    {
        transform.GetChild(1).GetComponent<Text>().text = PlayerData._nShootCount.ToString();
    }
}
