using UnityEngine.InputSystem;

// Действия ввода проекта (Unity генерирует этот класс из GameControls.inputactions).
public class GameControls
{
    private readonly InputActionMap m_Gameplay;
    private readonly InputAction m_Gameplay_Move;
    private readonly InputAction m_Gameplay_Look;
    private readonly InputAction m_Gameplay_Jump;
    private readonly InputAction m_Gameplay_Dash;
    private readonly InputAction m_Gameplay_Interact;

    public GameControls()
    {
        m_Gameplay = new InputActionMap("Gameplay");
        m_Gameplay_Move = m_Gameplay.AddAction("Move", "<Gamepad>/leftStick");
        m_Gameplay_Look = m_Gameplay.AddAction("Look", "<Mouse>/delta");
        m_Gameplay_Jump = m_Gameplay.AddAction("Jump", "<Keyboard>/space");
        m_Gameplay_Dash = m_Gameplay.AddAction("Dash", "<Keyboard>/leftShift");
        m_Gameplay_Interact = m_Gameplay.AddAction("Interact", "<Keyboard>/e");
    }

    public GameplayActions Gameplay => new GameplayActions(this);

    public struct GameplayActions
    {
        private readonly GameControls m_Wrapper;
        public GameplayActions(GameControls wrapper) { m_Wrapper = wrapper; }
        public InputAction Move => m_Wrapper.m_Gameplay_Move;
        public InputAction Look => m_Wrapper.m_Gameplay_Look;
        public InputAction Jump => m_Wrapper.m_Gameplay_Jump;
        public InputAction Dash => m_Wrapper.m_Gameplay_Dash;
        public InputAction Interact => m_Wrapper.m_Gameplay_Interact;
        public void Enable() => m_Wrapper.m_Gameplay.Enable();
        public void Disable() => m_Wrapper.m_Gameplay.Disable();
    }
}
