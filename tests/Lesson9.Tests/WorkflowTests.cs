using System;
using System.Activities;
using System.Collections.Generic;
using Lesson9;
using Xunit;

public class WorkflowTests
{
    [Fact]
    public void AKeyThatNamesNoArgumentFailsTheInvoke()
    {
        var arguments = new Dictionary<string, object> { { "albumId", 5 } };
        Assert.Throws<ArgumentException>(() => WorkflowInvoker.Invoke(new Workflow1(), arguments));
    }
}
