/*
 * A UI button that animates on pointer hover and on click, and moves the app between numbered
 * states stored in InfoHolder. Top-level buttons (subbutton false) subscribe to onStateChange in
 * Start, while sub-buttons subscribe to onStateStateChange in OnEnable. A top-level click sets the
 * state and sub-state and raises both ControlManager events, while a sub-button click sets only
 * the sub-state. A matching button then plays its click animation, pulls the shared hoverbutton
 * highlight onto itself and gives it its own color. The menu value changes no state and activates
 * menuopen instead.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class UIHover : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField] private GameObject icon;
    private Material mat;
    private Image img;
    private bool hover;
    private bool clicked;
    /// <summary>
    /// Progress of the hover animation: reset to 0 on pointer enter or exit and advanced in Update
    /// until it passes 1.
    /// </summary>
    private float timer;
    private RectTransform rt;
    private RectTransform childrt;
    private Image childimg;
    private Vector2 homePos;
    private Vector2 largePos;
    private Quaternion largeRot;
    private bool click;
    private float clicktimer;
    private Color homecolor;
    private Color nothomecolor;
    private Vector3 homeScale;
    [SerializeField] private bool subbutton;
    /// <summary>
    /// Sub-state this button writes to InfoHolder and compares against InfoHolder.GetStateState().
    /// </summary>
    [SerializeField] private int statestate;
    private UIMoveController umc;
    [SerializeField] private GameObject menuopen;
    private enum States
    {
        /// <summary>
        /// Because menu is -1, water is 0, and buttons compare InfoHolder's state with (int)state +
        /// 1: water matches state 1 and menu matches 0.
        /// </summary>
        menu = -1, water, ground, path, building, bridgeincline, fence, ruler, nature
    }
    [SerializeField] private States state;

    //subbutton
    [SerializeField] private GameObject hoverbutton;
    [SerializeField] private GameObject textbutton;
    [SerializeField] private string name;
    private Text txt;
    private RectTransform hoverbuttonrt;
    private Vector2 lasthoverpos;
    private int oldstate;
    private RectTransform textboxrt;
    private Vector3 lasttextboxpos;


    // Start is called before the first frame update
    void Start()
    {
        if (!subbutton)
        {
            ControlManager.current.onStateChange += OnStateChange;
        }
        

        rt = GetComponent<RectTransform>();
        childrt = icon.GetComponent<RectTransform>();
        childimg = icon.GetComponent<Image>();
        img = GetComponent<Image>();
        // The material is instantiated so that toggling the USE_TEXTURE_ON keyword changes only
        // this button, not every Image sharing the material.
        mat = Instantiate(img.material);
        img.material = mat;

        // These hold sizes, not positions: the large size is 4% bigger, so 100x40 grows to
        // 104x41.6.
        homePos = rt.sizeDelta;
        largePos = rt.sizeDelta * 1.04f;
        // Starting at 1 keeps both hover branches idle until the first pointer event resets the
        // timer.
        timer = 1;
        largeRot = Quaternion.Euler(new Vector3(0, 0, -10));

        homecolor = img.color;
        homeScale = rt.localScale;
        nothomecolor = new Color(247 / 255f, 245 / 255f, 231 / 255f);

        //subbutton
        hoverbuttonrt = hoverbutton.GetComponent<RectTransform>();
        txt = textbutton.GetComponentInChildren<Text>();
        textboxrt = textbutton.GetComponent<RectTransform>();

        lasttextboxpos = textboxrt.anchoredPosition; 

    }

    // Update is called once per frame
    void Update()
    {
        if (hover && timer <= 1)
        {
            // At 8 per second the animation lasts about 0.125 s. Lerp clamps t, so a last step
            // past 1 lands exactly on the end value.
            timer += Time.deltaTime * 8;
            rt.sizeDelta = Vector2.Lerp(homePos, largePos, timer);
            childrt.rotation = Quaternion.Lerp(Quaternion.identity, largeRot, timer);
            if (subbutton)
            {
                // With timer * 2 the text box reaches its spot 208 units above the button in half
                // the hover time.
                textboxrt.anchoredPosition = Vector2.Lerp(lasttextboxpos, rt.anchoredPosition + (Vector2.up * 208), timer * 2);
            }
        }
        else if (!hover && timer <= 1)
        {
            timer += Time.deltaTime * 8;
            rt.sizeDelta = Vector2.Lerp(largePos, homePos, timer);
            childrt.rotation = Quaternion.Lerp(largeRot, Quaternion.identity, timer);
        }
        else if (timer >= 1 && subbutton)
        {
            // While idle, the current text box position is kept as the start point of the next
            // slide.
            lasttextboxpos = textboxrt.anchoredPosition;
        }
        if (click && clicktimer < 1)
        {
            // At 4 per second the click animation lasts about 0.25 s, and the InfoHolder curve
            // shapes its easing.
            clicktimer += Time.deltaTime * 4;
            mat.DisableKeyword("USE_TEXTURE_ON");
            float t = InfoHolder.GetAC(0).Evaluate(clicktimer);

            // At t = 1 the button is two-thirds of its home scale, so a scale of 1 becomes about
            // 0.667.
            rt.localScale = Vector3.Lerp(homeScale, homeScale / 1.5f, t);
            img.color = Color.Lerp(homecolor, nothomecolor, t);
            childimg.color = Color.Lerp(Color.white, new Color(1, 1, 1, 0.3f), t);

            if (state != States.menu)
            {
                // The highlight glides from where it stood when the click began toward this
                // button, on a second curve.
                hoverbuttonrt.localPosition = Vector3.Lerp(lasthoverpos, rt.localPosition, InfoHolder.GetAC(1).Evaluate(clicktimer));
            }
        }
        else if (click)
        {
            // Scale and colors keep their last curve values, because nothing resets them here.
            click = false;
        }

        if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(2) ||Input.GetKeyDown(KeyCode.I))
        {
            // Captures the state at the press, before click handlers change it, so OnStateChange
            // can pass it to StartMove.
            oldstate = InfoHolder.GetState();
        }
    }
    private void OnStateStateChange()
    {
        // Only a sub-button whose state and sub-state both match responds.
        if (InfoHolder.GetState() == (int)state + 1 && InfoHolder.GetStateState() == statestate && subbutton)
        {
            // A null txt means Start has not run yet, so the components it would cache are looked
            // up here.
            if (txt == null)
            {
                txt = textbutton.GetComponentInChildren<Text>();
                textboxrt = textbutton.GetComponent<RectTransform>();
                hoverbuttonrt = hoverbutton.GetComponent<RectTransform>();
                rt = GetComponent<RectTransform>();
                img = GetComponent<Image>();
            }
            txt.text = name;
            textboxrt.anchoredPosition = rt.anchoredPosition + (Vector2.up * 208);
            InfoHolder.GetSound(1).Play();
            click = true;
            clicktimer = 0;
            lasthoverpos = hoverbuttonrt.localPosition;
            hoverbutton.GetComponent<Image>().color = img.color;
        }
    }


    private void OnStateChange()
    {
        // Every top-level button receives this event, but only the one matching the new state
        // reacts.
        if (InfoHolder.GetState() == (int)state + 1 && !subbutton)
        {
            int newstate = InfoHolder.GetState();
            if (umc == null)
            {
                umc = InfoHolder.GetControlManager().GetComponent<UIMoveController>();
            }
            if (newstate != oldstate)
            {
                umc.StartMove(oldstate, newstate);
            }
            click = true;
            clicktimer = 0;
            lasthoverpos = hoverbuttonrt.localPosition;
            hoverbutton.GetComponent<Image>().color = img.color;
            InfoHolder.GetSound(1).Play();
        }
    }
    public void OnPointerEnter(PointerEventData eventData)
    {
        // Restarting from 0 runs the grow animation from home size, and the button's name replaces
        // the shared text.
        timer = 0;
        mat.EnableKeyword("USE_TEXTURE_ON");
        hover = true;
        txt.text = name;
        InfoHolder.GetSound(0).Play();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        hover = false;
        timer = 0;
        mat.DisableKeyword("USE_TEXTURE_ON");
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        HandleClick();
    }
    /// <summary>
    /// At load, a sub-button matching the current state and sub-state places the highlight and
    /// label on itself.
    /// </summary>
    private void Awake()
    {
        if (subbutton)
        {
            if (InfoHolder.GetState() == (int)state && InfoHolder.GetStateState() == statestate)
            {
                // Awake runs before Start, so the components are looked up here.
                hoverbutton.GetComponent<RectTransform>().localPosition = GetComponent<RectTransform>().localPosition;
                hoverbutton.GetComponent<Image>().color = GetComponent<Image>().color;
                textbutton.GetComponentInChildren<Text>().text = name;
                textbutton.GetComponent<RectTransform>().anchoredPosition = GetComponent<RectTransform>().anchoredPosition + (Vector2.up * 208);
            }
        }
    }

    /// <summary>
    /// Pairing the subscription with OnEnable and OnDisable means inactive sub-buttons ignore
    /// sub-state changes.
    /// </summary>
    private void OnEnable()
    {
        if (subbutton)
        {
            ControlManager.current.onStateStateChange += OnStateStateChange;
        }
    }
    private void OnDisable()
    {
        if (subbutton)
        {
            ControlManager.current.onStateStateChange -= OnStateStateChange;
        }

    }
    private void HandleClick()
    {
        // A top-level button remembers the old state, sets the new state and sub-state, and starts
        // a move only when the state actually changes.
        if (state != States.menu)
        {
            if (!subbutton)
            {
                oldstate = InfoHolder.GetState();
                InfoHolder.SetState((int)state + 1);
                InfoHolder.SetStateState(statestate);
                int newstate = (int)state + 1;
                if (umc == null)
                {
                    umc = InfoHolder.GetControlManager().GetComponent<UIMoveController>();
                }

                if (newstate != oldstate)
                {
                    umc.StartMove(oldstate, newstate);
                }
                // Raising onStateChange first lets listeners such as UIMoveController switch
                // windows before onStateStateChange goes out.
                ControlManager.current.StateChange();
                ControlManager.current.StateStateChange();
            }
            else
            {
                InfoHolder.SetStateState(statestate);
                ControlManager.current.StateStateChange();
            }
        }
        click = true;
        clicktimer = 0;
        if (state != States.menu)
        {
            // Copying the color keeps the highlight matching the button it is moving to.
            lasthoverpos = hoverbuttonrt.localPosition;
            hoverbutton.GetComponent<Image>().color = img.color;
        }
        else
        {
            menuopen.SetActive(true);
        }
        InfoHolder.GetSound(1).Play();
    }
}
