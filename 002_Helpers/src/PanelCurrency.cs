/*
 * Shows the player's coin balance and animates newly added coins counting up into it. Two static
 * actions are the entry points. OnSoftCurrencyEarned shows the balance minus an amount that has
 * not been counted yet. OnSoftCurrencyAdded sets or adds to the pending amtToAddSoft and can start
 * the DelayedAddSoft tally. Until the tally moves it over, the main label shows the saved total
 * minus amtToAddSoft. Handlers are attached in InitializePanel and detached in OnDestroy.
 */
using System.Collections;

using UnityEngine;

public class PanelCurrency : _PanelBase
{
	/// <summary>
	/// Balances above this show as the capped number with a "+" suffix.
	/// </summary>
	public const int DISPLAY_MAX = 9999999;


    public static System.Action<int> OnSoftCurrencyEarned;
	public static System.Action<int, bool, bool> OnSoftCurrencyAdded;


	public UILabel labelCurrencySoft;
	
	public UILabel labelAddSoft;
    public UILabel labelPlusSoft;
	
	/// <summary>
	/// Coins already in the saved total but not yet counted into the main label. It is reset on
	/// enable, on disable and after a tally.
	/// </summary>
	private int amtToAddSoft = 0;
	

	public override void InitializePanel()
	{
        OnSoftCurrencyAdded += OnCurrencySoft;
        OnSoftCurrencyEarned += OnCurrencySoftSetup;

        labelCurrencySoft.text = string.Format("{0:n0}", GameManager.SaveData.Coins);

        ResetLabels();
	}

    public override void PrepareEnablePanel(bool instant)
    {
        ResetLabels();
        UpdateCurrency();
    }

	public override void PrepareDisablePanel(bool instant)
	{
		amtToAddSoft = 0;
		
		StopAllCoroutines();
	}

	public void UpdateCurrency()
	{
		int totalAmt = GameManager.SaveData.Coins;
		
		// Above the cap the pending amount is ignored. Otherwise the label leaves out pending
		// coins: 1,500 saved with 200 pending shows 1,300.
		labelCurrencySoft.text = totalAmt > DISPLAY_MAX ? string.Format("{0:n0}", DISPLAY_MAX) + "+" : string.Format("{0:n0}", totalAmt - amtToAddSoft);
	}

    private void ResetLabels()
    {
        amtToAddSoft = 0;
        labelAddSoft.text = string.Empty;
        labelAddSoft.enabled = true;
        labelAddSoft.alpha = 1f;
        
        labelPlusSoft.text = string.Empty;
        labelPlusSoft.enabled = true;
        labelPlusSoft.alpha = 1f;
    }

    private IEnumerator DelayedAddSoft(float delay)
	{
        // Once the total is over the cap the delay is skipped, since the label will only show the
        // capped text.
        bool max = GameManager.SaveData.Coins > DISPLAY_MAX;
        
        if (!max)
        {
            yield return new WaitForSeconds(delay);
        }
        
        int totalAmt = GameManager.SaveData.Coins;
        int displayAmt = totalAmt - amtToAddSoft;
        int displayAddAmt = amtToAddSoft;
		// Steps by 2.5% of the pending amount, at least 1 per frame. With 1,000 pending that is 25
		// per frame, so the tally takes 40 frames; with 30 pending, 0.75 rounds down to 0 and the
		// step becomes 1.
		int stepVal = Mathf.Max(1, (int)(Mathf.Abs(amtToAddSoft) * 0.025f));

        while (displayAmt < totalAmt)
        {
            // Clamps the last step so the main number lands exactly on the total and the add label
            // lands on zero.
            displayAmt = Mathf.Min(displayAmt + stepVal, totalAmt);
            displayAddAmt = Mathf.Max(displayAddAmt - stepVal, 0);
            
            if (displayAmt > DISPLAY_MAX)
            {
                max = true;
            }
            
            labelCurrencySoft.text = max ? string.Format("{0:n0}", DISPLAY_MAX) + "+" : string.Format("{0:n0}", displayAmt);
            labelAddSoft.text = string.Format("{0:n0}", displayAddAmt);
            
            yield return null;
        }

        // All of it is counted in now, so nothing is pending any more.
        amtToAddSoft = 0;

        // The add labels stay for one second, then fade over 0.5 s at 2 alpha per second before
        // being disabled. ResetLabels enables them again.
        yield return new WaitForSeconds(1);

        float timer = 0.5f;
        float dt = 0f;
        float alphaRate = 1 / timer;

        while (timer > 0f)
        {
            dt = Time.deltaTime;
            timer -= dt;

            labelPlusSoft.alpha -= alphaRate * dt;
            labelAddSoft.alpha -= alphaRate * dt;

            yield return null;
        }

        labelPlusSoft.enabled = false;
        labelAddSoft.enabled = false;
    }

    private void OnCurrencySoftSetup(int amt)
    {
		int total = GameManager.SaveData.Coins;

		// The amount label isn't touched here; OnCurrencySoft fills it.
		labelPlusSoft.text = "+ ";
		labelCurrencySoft.text = total - amt > DISPLAY_MAX ? string.Format("{0:n0}", DISPLAY_MAX) + "+" : string.Format("{0:n0}", total - amt);
    }

    
	/// <summary>
	/// With instant, the pending amount is replaced and the main label is set at once. Otherwise
	/// the amount is added to what is pending, so several quick gains tally together. When tally is
	/// set, the count-up waits 1 s if instant and starts at once if not.
	/// </summary>
	private void OnCurrencySoft(int amt, bool tally, bool instant)
	{
		int total = GameManager.SaveData.Coins;

		if (instant)
		{
			amtToAddSoft = amt;

			labelCurrencySoft.text = total - amt > DISPLAY_MAX ? string.Format("{0:n0}", DISPLAY_MAX) + "+" : string.Format("{0:n0}", total - amt);
		}
		else
        {
			amtToAddSoft += amt;
        }
		
		labelAddSoft.text = string.Format("{0:n0}", amtToAddSoft);
        
        // Places the "+ " label to the left of the amount label by that label's width, so it
        // shifts as the number gets wider.
        Vector3 pos = labelPlusSoft.cachedTransform.localPosition;
		pos.x = labelAddSoft.cachedTransform.localPosition.x - labelAddSoft.localSize.x;
		labelPlusSoft.cachedTransform.localPosition = pos;
		
		if (tally)
        {
			// A count-up still running is replaced, so two never write the labels at once.
			StopCoroutine("DelayedAddSoft");
			StartCoroutine("DelayedAddSoft", instant ? 1f : 0f);
        }
	}

    private void OnButton_CurrencySoft()
    {
        // Presses are ignored while the panel is in transition.
        if (InTransition)
        {
			return;
        }

        AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm");

        UIManager.Instance.ShowStore(Cost.CostType.CurrencySoft);
	}

    private void OnButton_CurrencyHard()
    {
        if (InTransition)
        {
			return;
        }

        AudioManager.Instance.PlayAudio(AudioManager.SourceType.USERINTERFACE, "Button_Confirm");

        UIManager.Instance.ShowStore(Cost.CostType.CurrencyHard);
    }

	private void OnDestroy()
	{
        OnSoftCurrencyAdded -= OnCurrencySoft;
        OnSoftCurrencyEarned -= OnCurrencySoftSetup;
	}
}
