using System;

/// <summary>
/// The AR state of the app.
/// </summary>
public class ARStateModel
{
    private ARStateVO vo;

    public Action<ARStateVO> stateChanged;

    public ARStateVO ARStateVO
    {
        get { return vo; }
        set
        {
            // Listeners are told only on a real change; the check compares with != on ARStateVO.
            if(vo != value)
            {
                vo = value;
                stateChanged?.Invoke(vo);
            }
        }
    }

    /// <summary>
    /// The enabled state of ARSesson
    /// </summary>
    public bool arEnabled
    {
        // Each setter swaps in a new value object, so a listener gets a snapshot of the state.
        get { return vo.arEnabled; }
        set
        {
            // Changing a single field builds a new value object before listeners are called.
            if(value != vo.arEnabled)
            {
                vo = new ARStateVO(value, vo.pizzaViewStatus, vo.planeViewStatus);
                stateChanged?.Invoke(vo);
            }
        }
    }

    /// <summary>
    /// True if the pizza view has been seen in AR_SCENE
    /// </summary>
    public ViewedStatus pizzaViewStatus
    {
        get { return vo.pizzaViewStatus; }
        set
        {
            if (value != vo.pizzaViewStatus)
            {
                vo = new ARStateVO(vo.arEnabled, value, vo.planeViewStatus);
                stateChanged?.Invoke(vo);
            }
        }
    }

    /// <summary>
    /// True if the plane view has been seen in AR_SCENE
    /// </summary>
    public ViewedStatus planeViewStatus
    {
        get { return vo.planeViewStatus; }
        set
        {
            if (value != vo.planeViewStatus)
            {
                vo = new ARStateVO(vo.arEnabled, vo.pizzaViewStatus, value);
                stateChanged?.Invoke(vo);
            }
        }
    }
}
