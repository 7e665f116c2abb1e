/*
 * Declares a date endpoint: its DateTime value and a comparison with now.
 */
using System;





namespace AuditRemoting {
    public interface DateEndPoint {

        DateTime Value { get; }

        int CompareToNow();

    }

}
