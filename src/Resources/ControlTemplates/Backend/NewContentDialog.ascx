<%@ Control Language="C#" %>
<div class="newContentDialog">
    <h3>New event</h3>
    <p>Create an event and share it with the other providers.</p>
</div>
