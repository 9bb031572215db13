/*
 * Shows the Steps textures one click at a time and reports through the Init callback: false with
 * no steps, true after the last step, closing either way. Example: with 3 steps the third click
 * reaches current 3 and finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class TutorialDialogController : DialogBase
{
    public Button NextStepButton;
    public RawImage TutorialImage;
    public Texture[] Steps;

    int current;

    private Action<bool> _callback;

    protected override void Start()
    {
        base.Start();

        NextStepButton.onClick.AddListener(NextStepButtonClick);
    }

    public void Init(Action<bool> callback)
    {
        current = 0;
        _callback = callback;
        if (Steps == null || Steps.Length == 0)
        {
            callback(false);
            CloseDialog();
            return;
        }
        TutorialImage.texture = Steps[current];
    }

    public void NextStepButtonClick()
    {
        current++;
        if (Steps.Length > current)
        {
            TutorialImage.texture = Steps[current];
        }
        else
        {
            _callback(true);
            CloseDialog();
        }
    }

    /// <summary>
    /// While enabled, the global exit action advances a step like a click.
    /// </summary>
    void OnEnable()
    {
        GloablCanvasController.Instance.ExitActions.Add(NextStepButtonClick);
    }

    void OnDisable()
    {
        GloablCanvasController.Instance.ExitActions.Remove(NextStepButtonClick);
    }
}
