/*
 * A single cell in the contract inventory grid. SetData shows either an add button (item named
 * "plus") or a skin with its price and sprite. Button_Click flips the background sprite to mark
 * selection and passes the item and new state to ContractScript, so SetData must run first.
 */
using UnityEngine;
using UnityEngine.UI;

public class ContractInventoryButton : MonoBehaviour
{
	public ContractScript ContractScript;
	Item item;

	//Элементы
	public Image SkinImage;
	public Image BgImage;
	public Text SkinValue;
	public Sprite BgSpriteDark;
	public Sprite BgSpriteWhite;

	public void SetData(Item item)
	{
		//Задаем данные
		this.item = item;
		
		//Кнопка добавить
		if (item.name == "plus")
		{
			// The plus cell returns here, so its price text and skin sprite keep whatever they
			// already showed.
			SkinImage.sprite = Resources.Load<Sprite>("Images/plus");
			return;
		}

		//Значение
		SkinValue.text = "$" + (item.value / 100.0).ToString("0.00");

		//Тип скина
		SkinImage.sprite = GlobalControl.Instance.skins_sprites[item.id];
	}

	//Нажатие кнопки
	public void Button_Click()
	{
		// The plus cell always reports false.
		bool selected = false;
		//Не плюсик
		if (item.name != "plus")
		{
			//Не выбрано
			if (BgImage.sprite == BgSpriteDark)
			{
				selected = true;
				BgImage.sprite = BgSpriteWhite;
			}
			else //Выбрано
			{
				BgImage.sprite = BgSpriteDark;
				selected = false;
			}
		}
		ContractScript.InventoryClick(item, selected);
	}
}
