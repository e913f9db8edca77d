/*
 * Checks that ARStateModel sends a full ARStateVO snapshot through stateChanged only when a value
 * actually changes, and that ARStateVO compares by all three fields.
 */
using System.Collections.Generic;
using NUnit.Framework;

public class ARStateModelTests
{
    [Test]
    public void ChangingOneField_SendsNewSnapshotKeepingTheOthers_SameValueSendsNothing()
    {
        var model = new ARStateModel();
        var heard = new List<ARStateVO>();
        model.stateChanged += heard.Add;

        model.arEnabled = true;
        model.planeViewStatus = ViewedStatus.Visible;
        model.pizzaViewStatus = ViewedStatus.TimedOut;
        model.arEnabled = true;
        model.planeViewStatus = ViewedStatus.Visible;
        // Worked trace: the three changes above give (true, NeverSeen, NeverSeen), (true,
        // NeverSeen, Visible) and (true, TimedOut, Visible); the two repeats and this assignment
        // equal the current state, so heard keeps three entries.
        model.ARStateVO = new ARStateVO(true, ViewedStatus.TimedOut, ViewedStatus.Visible);

        CollectionAssert.AreEqual(new[]
        {
            new ARStateVO(true, ViewedStatus.NeverSeen, ViewedStatus.NeverSeen),
            new ARStateVO(true, ViewedStatus.NeverSeen, ViewedStatus.Visible),
            new ARStateVO(true, ViewedStatus.TimedOut, ViewedStatus.Visible),
        }, heard);
    }

    [Test]
    public void StateVO_EqualityComparesAllThreeFields()
    {
        var vo = new ARStateVO(true, ViewedStatus.Visible, ViewedStatus.NotVisible);

        Assert.IsTrue(vo == new ARStateVO(true, ViewedStatus.Visible, ViewedStatus.NotVisible));
        // Swapping the two view statuses must count as unequal, so the fields are compared by
        // position.
        Assert.IsTrue(vo != new ARStateVO(true, ViewedStatus.NotVisible, ViewedStatus.Visible));
        Assert.IsFalse(vo.Equals(new ARStateVO(false, ViewedStatus.Visible, ViewedStatus.NotVisible)));
        Assert.IsFalse(vo.Equals((object)null));
    }
}
